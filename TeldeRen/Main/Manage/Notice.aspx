<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Editing;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetNotice");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Post": CResult.CurrentResult(TeldeRen.Manage.Notice.Post(Current.Querys)); break;
                case "Edit": CResult.CurrentResult(TeldeRen.Manage.Notice.Edit(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Notice.Delete(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Notice.aspx");
        }
        Editing = TeldeRen.Manage.Notice.Detail(Current.Querys.GetInt("NoticeId"));
        Common.BindRepeater(TeldeRen.Manage.Notice.Notices(), Items);
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "公告管理"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Notice"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<table>
<tr><th>标题</th><th>类型</th><th>发布</th><th>到期</th><th></th></tr>
<asp:Repeater ID="Items" runat="server"><ItemTemplate>
<tr><td><%# HttpUtility.HtmlEncode(Eval("Name")) %></td><td><%# TeldeRen.Manage.Notice.TypeName(Eval("Type")) %></td><td><%# Eval("First") %></td><td><%# Base.ToDateTime(Eval("Last")).ToString("yyyy-MM-dd") %></td>
<td><a href="Notice.aspx?NoticeId=<%# Eval("NoticeId") %>">编辑</a> <a href="Popem.aspx?ResourceId=<%# Eval("NoticeId") %>&amp;ResourceType=4">权限</a>
<form method="post" action="Notice.aspx" style="display:inline"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="NoticeId" value="<%# Eval("NoticeId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<h2><%= Editing.GetInt("NoticeId") > 0 ? "编辑" : "发布" %>公告</h2>
<% if (!Editing.IsNull("Banner")) { %><p><img src="<%= Current.Virtual + Editing.GetString("Banner").Replace("\\", "/") %>" alt="" /></p><% } %>
<form method="post" action="Notice.aspx" enctype="multipart/form-data">
    <input type="hidden" name="Action" value="<%= Editing.GetInt("NoticeId") > 0 ? "Edit" : "Post" %>" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="NoticeId" value="<%= Editing.GetInt("NoticeId") %>" />
    <p><label>标题 <input type="text" name="Name" size="48" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>类型 <select name="Type"><%= Options(0, 3, TeldeRen.Manage.Notice.TypeName, Editing.GetInt("Type")) %></select></label>
    <label>到期日期 <input type="text" name="Last" value="<%= Editing.GetInt("NoticeId") > 0 ? Editing.GetDateTime("Last").ToString("yyyy-MM-dd") : "" %>" /></label></p>
    <p><label>内容 <textarea name="Remark" rows="6" cols="60"><%= HttpUtility.HtmlEncode(Editing.GetString("Remark")) %></textarea></label></p>
    <p><label>横幅图片 <input type="file" name="Banner" /></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
