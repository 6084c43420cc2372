<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected int ParentId;
    protected CHash Parent;
    protected CHash Editing;
    protected CTable Groups;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetTags");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Add": CResult.CurrentResult(TeldeRen.Manage.Group.Add(Current.Querys)); break;
                case "Edit": CResult.CurrentResult(TeldeRen.Manage.Group.Edit(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Group.Delete(Current.Querys)); break;
                case "Move": CResult.CurrentResult(TeldeRen.Manage.Group.Move(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Group.aspx?ParentId=" + Current.Querys.GetInt("ParentId"));
        }
        ParentId = Current.Querys.GetInt("ParentId");
        Parent = TeldeRen.Manage.Group.Detail(ParentId);
        Editing = TeldeRen.Manage.Group.Detail(Current.Querys.GetInt("GroupId"));
        Groups = TeldeRen.Manage.Group.GroupSelect(0);
        Common.BindRepeater(TeldeRen.Manage.Group.Groups(ParentId), Items);
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "标签分组"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Tag"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<p id="path"><a href="Group.aspx">全部标签分组</a> &gt; <%= TeldeRen.Manage.Group.ParentPath(ParentId, "<a href=\"Group.aspx?ParentId={0}\">{1}</a> &gt; ") %></p>
<table>
<tr><th>名称</th><th>标签</th><th></th></tr>
<asp:Repeater ID="Items" runat="server"><ItemTemplate>
<tr><td><a href="Group.aspx?ParentId=<%# Eval("GroupId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a> (<%# Eval("Childs") %>)</td><td><%# Eval("Tags") %></td>
<td><a href="Group.aspx?ParentId=<%= ParentId %>&amp;GroupId=<%# Eval("GroupId") %>">编辑</a>
<form method="post" action="Group.aspx" style="display:inline"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="ParentId" value="<%= ParentId %>" /><input type="hidden" name="GroupId" value="<%# Eval("GroupId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<% if (Editing.GetInt("GroupId") > 0) { %>
<h2>编辑分组 <%= HttpUtility.HtmlEncode(Editing.GetString("FullName")) %></h2>
<form method="post" action="Group.aspx">
    <input type="hidden" name="Action" value="Edit" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="GroupId" value="<%= Editing.GetInt("GroupId") %>" />
    <input type="hidden" name="ParentId" value="<%= Editing.GetInt("ParentId") %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>备注 <textarea name="Remark" rows="3" cols="48"><%= HttpUtility.HtmlEncode(Editing.GetString("Remark")) %></textarea></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% } %>
<h2>添加分组<%= Parent.GetInt("GroupId") > 0 ? "到 " + HttpUtility.HtmlEncode(Parent.GetString("FullName")) : "" %></h2>
<form method="post" action="Group.aspx">
    <input type="hidden" name="Action" value="Add" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="ParentId" value="<%= ParentId %>" />
    <input type="hidden" name="ParentPath" value="<%= Parent.GetInt("GroupId") > 0 ? HttpUtility.HtmlAttributeEncode(Parent.GetString("FullName") + ">") : "" %>" />
    <p><label>名称 <input type="text" name="Name" /></label></p>
    <p><input type="submit" value="添加" /></p>
</form>
<h2>转移分组标签</h2>
<form method="post" action="Group.aspx">
    <input type="hidden" name="Action" value="Move" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="ParentId" value="<%= ParentId %>" />
    <p>将 <select name="SelectGroupId"><%= Options(Groups, "GroupId", "FullName", 0) %></select> 的全部标签转移到 <select name="TargetGroupId"><%= Options(Groups, "GroupId", "FullName", 0) %></select>
    <input type="submit" value="转移" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
