<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Editing;
    protected CTable Groups;
    protected string Querys;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetTags");
        CHash Forms = Current.Querys;
        if (Request.HttpMethod == "POST")
        {
            switch (Forms.GetString("Action"))
            {
                case "Add": CResult.CurrentResult(TeldeRen.Manage.Tag.Add(Forms)); break;
                case "Modify": CResult.CurrentResult(TeldeRen.Manage.Tag.Modify(Forms)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Tag.Delete(Forms)); break;
                case "Move": CResult.CurrentResult(TeldeRen.Manage.Tag.Move(Forms)); break;
                case "Vouch": CResult.CurrentResult(TeldeRen.Manage.Tag.Vouch(Forms)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Tag.aspx");
        }
        Groups = TeldeRen.Manage.Group.GroupSelect(0);
        Editing = TeldeRen.Manage.Tag.Detail(Forms.GetInt("TagId"));
        Common.BindRepeater(TeldeRen.Manage.Tag.Tags(Forms.GetString("Keyword"), Forms.GetInt("Vouch"), Forms.GetInt("GroupId"), "Name Asc", Common.CurrentPageId, out Querys), Tags);
    }

    protected string PageUrl(int PageId)
    {
        return "Tag.aspx?PageId=" + PageId + "&Keyword=" + HttpUtility.UrlEncode(Current.Querys.GetString("Keyword")) + "&Vouch=" + Current.Querys.GetInt("Vouch") + "&GroupId=" + Current.Querys.GetInt("GroupId");
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "标签管理"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Tag"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="get" action="Tag.aspx">
    <label>关键字 <input type="text" name="Keyword" value="<%= HttpUtility.HtmlAttributeEncode(Current.Querys.GetString("Keyword")) %>" /></label>
    <label>推荐 <select name="Vouch"><option value="">所有</option><%= Options(0, 2, TeldeRen.Manage.Tag.VouchName, Current.Querys.IsNull("Vouch") ? -1 : Current.Querys.GetInt("Vouch")) %></select></label>
    <label>分组 <select name="GroupId"><option value="">所有</option><%= Options(Groups, "GroupId", "FullName", Current.Querys.GetInt("GroupId")) %></select></label>
    <input type="submit" value="查询" />
</form>
<p><%= Querys %></p>
<form method="post" action="Tag.aspx">
<input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<table>
<tr><th></th><th>标签</th><th>同义词</th><th>分组</th><th>推荐</th><th>文件</th><th></th></tr>
<asp:Repeater ID="Tags" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="Tag" value="<%# Eval("TagId") %>" /></td><td><%# HttpUtility.HtmlEncode(Eval("Name")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Synonym")) %></td>
<td><%# HttpUtility.HtmlEncode(Eval("GroupName")) %></td><td><%# TeldeRen.Manage.Tag.VouchName(Eval("Vouch")) %></td><td><%# Eval("Files") %></td><td><a href="Tag.aspx?TagId=<%# Eval("TagId") %>">编辑</a></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>选中的标签：<button type="submit" name="Action" value="Delete">删除</button>
移动到分组 <select name="TargetGroupId"><%= Options(Groups, "GroupId", "FullName", 0) %></select> <button type="submit" name="Action" value="Move">移动</button>
设为 <select name="TargetVouch"><%= Options(0, 2, TeldeRen.Manage.Tag.VouchName, 1) %></select> <button type="submit" name="Action" value="Vouch">推荐</button></p>
</form>
<p><a href="<%= PageUrl(Math.Max(1, Common.CurrentPageId - 1)) %>">上一页</a> <a href="<%= PageUrl(Common.CurrentPageId + 1) %>">下一页</a></p>
<% if (Editing.GetInt("TagId") > 0) { %>
<h2>编辑标签 <%= HttpUtility.HtmlEncode(Editing.GetString("Name")) %></h2>
<form method="post" action="Tag.aspx">
    <input type="hidden" name="Action" value="Modify" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="TagId" value="<%= Editing.GetInt("TagId") %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>同义词（逗号分隔） <input type="text" name="Synonym" size="48" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Synonym").Replace("{", "").Replace("}", "")) %>" /></label></p>
    <p><label>分组 <select name="GroupId"><option value="0">无</option><%= Options(Groups, "GroupId", "FullName", Editing.GetInt("GroupId")) %></select></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% } %>
<h2>添加标签</h2>
<form method="post" action="Tag.aspx">
    <input type="hidden" name="Action" value="Add" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>标签（多个用逗号或换行分隔） <textarea name="Tags" rows="3" cols="48"></textarea></label></p>
    <p><label>分组 <select name="GroupId"><option value="0">无</option><%= Options(Groups, "GroupId", "FullName", 0) %></select></label></p>
    <p><input type="submit" value="添加" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
