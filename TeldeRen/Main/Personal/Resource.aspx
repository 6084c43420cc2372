<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(true, "");
        int UserId = Common.GetTicket(true).GetInt("UserId");
        Common.BindRepeater(TeldeRen.Public.Resource.GetListItems(UserId, Current.Querys.GetString("Keyword"), "", UserId, "", "", Current.Querys.GetString("SubmitStart"),
            Current.Querys.GetString("SubmitEnd"), "", "", Current.Querys.GetInt("ResourceType"), "Name Asc", Common.CurrentPageId, 20), Resources);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "我的资源"); Global.Head("Main/Template/Head.html", "Personal"); Guide.Personal("Main/Template/Personal.html", "Resource"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="get" action="Resource.aspx">
    <label>关键字 <input type="text" name="Keyword" value="<%= HttpUtility.HtmlAttributeEncode(Current.Querys.GetString("Keyword")) %>" /></label>
    <label>上传从 <input type="text" name="SubmitStart" /></label> <label>到 <input type="text" name="SubmitEnd" /></label>
    <select name="ResourceType"><option value="0">全部</option><option value="2">文件夹</option><option value="3">文件</option></select>
    <input type="submit" value="搜索" />
</form>
<table>
<tr><th>名称</th><th>位置</th><th>大小</th><th>上传时间</th></tr>
<asp:Repeater ID="Resources" runat="server"><ItemTemplate>
<tr><td><%# Base.ToInt(Eval("ResourceType")) == 3 ? "<a href=\"../Broswer/File.aspx?FileId=" + Eval("ResourceId") + "\">" + HttpUtility.HtmlEncode(Eval("Name")) + "</a>" : HttpUtility.HtmlEncode(Eval("Name")) %></td>
<td><%# HttpUtility.HtmlEncode(Eval("Path")) %></td><td><%# Base.ToSize(Base.ToLong(Eval("Length"))) %></td><td><%# Eval("First") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="Resource.aspx?PageId=<%= Math.Max(1, Common.CurrentPageId - 1) %>">上一页</a> <a href="Resource.aspx?PageId=<%= Common.CurrentPageId + 1 %>">下一页</a></p>
<% Global.Foot("Main/Template/Foot.html"); %>
