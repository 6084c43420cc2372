<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected int ParentId;
    protected CHash Parent;
    protected CHash Editing;
    protected CTable Grades;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetUsers");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Add": CResult.CurrentResult(TeldeRen.Manage.Grade.Add(Current.Querys)); break;
                case "Edit": CResult.CurrentResult(TeldeRen.Manage.Grade.Edit(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Grade.Delete(Current.Querys)); break;
                case "Move": CResult.CurrentResult(TeldeRen.Manage.Grade.Move(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Grade.aspx?ParentId=" + Current.Querys.GetInt("ParentId"));
        }
        ParentId = Current.Querys.GetInt("ParentId");
        Parent = TeldeRen.Manage.Grade.Detail(ParentId);
        Editing = TeldeRen.Manage.Grade.Detail(Current.Querys.GetInt("GradeId"));
        Grades = TeldeRen.Manage.Grade.GradeSelect(0);
        Common.BindRepeater(TeldeRen.Manage.Grade.Grades(ParentId), Items);
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "用户分组"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "User"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<p id="path"><a href="Grade.aspx">全部用户分组</a> &gt; <%= TeldeRen.Manage.Grade.ParentPath(ParentId, "<a href=\"Grade.aspx?ParentId={0}\">{1}</a> &gt; ") %></p>
<table>
<tr><th>名称</th><th>用户</th><th>空间</th><th>默认</th><th></th></tr>
<asp:Repeater ID="Items" runat="server"><ItemTemplate>
<tr><td><a href="Grade.aspx?ParentId=<%# Eval("GradeId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a> (<%# Eval("Childs") %>)</td><td><%# Eval("Users") %></td>
<td><%# Base.ToSize(Base.ToLong(Eval("Capacity"))) %></td><td><%# Base.ToInt(Eval("IsDefault")) > 0 ? "是" : "" %></td>
<td><a href="Grade.aspx?ParentId=<%= ParentId %>&amp;GradeId=<%# Eval("GradeId") %>">编辑</a>
<form method="post" action="Grade.aspx" style="display:inline"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="ParentId" value="<%= ParentId %>" /><input type="hidden" name="GradeId" value="<%# Eval("GradeId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<% if (Editing.GetInt("GradeId") > 0) { %>
<h2>编辑分组 <%= HttpUtility.HtmlEncode(Editing.GetString("FullName")) %></h2>
<form method="post" action="Grade.aspx">
    <input type="hidden" name="Action" value="Edit" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="GradeId" value="<%= Editing.GetInt("GradeId") %>" />
    <input type="hidden" name="ParentId" value="<%= Editing.GetInt("ParentId") %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>空间 (MB) <input type="text" name="Capacity" value="<%= Editing.GetLong("Capacity") / 1024 / 1024 %>" /></label></p>
    <p><label>默认分组 <select name="IsDefault"><option value="0">否</option><option value="1"<%= Editing.GetInt("IsDefault") > 0 ? " selected" : "" %>>是</option></select></label></p>
    <p><label>备注 <textarea name="Remark" rows="3" cols="48"><%= HttpUtility.HtmlEncode(Editing.GetString("Remark")) %></textarea></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% } %>
<h2>添加分组<%= Parent.GetInt("GradeId") > 0 ? "到 " + HttpUtility.HtmlEncode(Parent.GetString("FullName")) : "" %></h2>
<form method="post" action="Grade.aspx">
    <input type="hidden" name="Action" value="Add" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="ParentId" value="<%= ParentId %>" />
    <input type="hidden" name="ParentPath" value="<%= Parent.GetInt("GradeId") > 0 ? HttpUtility.HtmlAttributeEncode(Parent.GetString("FullName") + ">") : "" %>" />
    <p><label>名称 <input type="text" name="Name" /></label></p>
    <p><label>空间 (MB) <input type="text" name="Capacity" value="1024" /></label></p>
    <p><label>默认分组 <select name="IsDefault"><option value="0">否</option><option value="1">是</option></select></label></p>
    <p><input type="submit" value="添加" /></p>
</form>
<h2>转移分组用户</h2>
<form method="post" action="Grade.aspx">
    <input type="hidden" name="Action" value="Move" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="ParentId" value="<%= ParentId %>" />
    <p>将 <select name="SelectGradeId"><%= Options(Grades, "GradeId", "FullName", 0) %></select> 的全部用户转移到 <select name="TargetGradeId"><%= Options(Grades, "GradeId", "FullName", 0) %></select>
    <input type="submit" value="转移" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
