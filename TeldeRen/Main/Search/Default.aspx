<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Ticket;
    protected CTable Users;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Common.APP_CANBROSWER) Common.NedTicket(true, "");
        Ticket = Common.GetTicket(true);
        CHash Forms = Current.Querys;
        string Querys;
        Users = TeldeRen.Manage.User.Users("", -1, 0, 0, 0, "Username Asc", 1, 1000, out Querys);
        Common.BindRepeater(TeldeRen.Manage.Extension.Extensions(), Extensions);
        Common.BindRepeater(TeldeRen.Public.Resource.GetListItems(Ticket.GetInt("UserId"), Forms.GetString("Keyword"), Forms.GetString("Extensions"), Forms.GetInt("SubmitId"),
            Forms.GetString("SubmitPath"), Forms.GetString("Path"), Forms.GetString("SubmitStart"), Forms.GetString("SubmitEnd"), Forms.GetString("UpdateStart"),
            Forms.GetString("UpdateEnd"), Forms.GetInt("ResourceType"), Forms.GetString("Order"), Common.CurrentPageId, 20), Resources);
    }

    protected string Field(string Name)
    {
        return HttpUtility.HtmlAttributeEncode(Current.Querys.GetString(Name));
    }

    protected string PageUrl(int PageId)
    {
        string Url = Current.FilterUrl("PageId");
        return Url + (Url.Contains("?") ? "&" : "?") + "PageId=" + PageId;
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "搜索"); Global.Head("Main/Template/Head.html", "Search"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="get" action="Default.aspx">
    <p><label>关键字 <input type="text" name="Keyword" value="<%= Field("Keyword") %>" /></label>
    <label>类型 <select name="ResourceType"><option value="0">全部</option><option value="2"<%= Current.Querys.GetInt("ResourceType") == 2 ? " selected" : "" %>>文件夹</option>
    <option value="3"<%= Current.Querys.GetInt("ResourceType") == 3 ? " selected" : "" %>>文件</option></select></label>
    <label>排序 <select name="Order"><option value="Name Asc">名称</option><option value="Last Desc">更新时间</option><option value="Length Desc">大小</option><option value="RCount Desc">浏览次数</option></select></label></p>
    <p>文件类型：<asp:Repeater ID="Extensions" runat="server"><ItemTemplate><label><input type="checkbox" name="Extensions" value="<%# Eval("Extension") %>"
    <%# ("," + Current.Querys.GetString("Extensions") + ",").Contains("," + Eval("Extension") + ",") ? "checked " : "" %>/><%# HttpUtility.HtmlEncode(Eval("Extension")) %></label> </ItemTemplate></asp:Repeater></p>
    <p><label>上传者 <select name="SubmitId"><option value="0">所有</option><% if (Ticket.GetInt("UserId") > 0) { %><option value="<%= Ticket.GetInt("UserId") %>"><%= HttpUtility.HtmlEncode(Ticket.GetString("Nick")) %></option><% } %>
    <%= Options(Users, "UserId", "Nick", Current.Querys.GetInt("SubmitId")) %></select></label>
    <label>上传者分组路径 <input type="text" name="SubmitPath" value="<%= Field("SubmitPath") %>" /></label>
    <label>位置 <input type="text" name="Path" value="<%= Field("Path") %>" /></label></p>
    <p><label>上传从 <input type="text" name="SubmitStart" value="<%= Field("SubmitStart") %>" /></label> <label>到 <input type="text" name="SubmitEnd" value="<%= Field("SubmitEnd") %>" /></label>
    <label>更新从 <input type="text" name="UpdateStart" value="<%= Field("UpdateStart") %>" /></label> <label>到 <input type="text" name="UpdateEnd" value="<%= Field("UpdateEnd") %>" /></label>
    <input type="submit" value="搜索" /></p>
</form>
<table>
<tr><th></th><th>名称</th><th>位置</th><th>大小</th><th>上传者</th><th>更新时间</th></tr>
<asp:Repeater ID="Resources" runat="server"><ItemTemplate>
<tr><td><img src="<%# Current.Virtual + TeldeRen.Public._File.ThumbUrl(Eval("Thumb"), Eval("Extension"), Eval("ResourceType")) %>" width="48" height="48" alt="" /></td>
<td><%# Base.ToInt(Eval("ResourceType")) == 3 ? "<a href=\"../Broswer/File.aspx?FileId=" + Eval("ResourceId") + "\">" + HttpUtility.HtmlEncode(Eval("Name")) + "</a>"
    : "<a href=\"../Broswer/Default.aspx?StorageId=" + Eval("StorageId") + "&amp;FolderId=" + Eval("ResourceId") + "\">" + HttpUtility.HtmlEncode(Eval("Name")) + "</a>" %></td>
<td><%# HttpUtility.HtmlEncode(Eval("Path")) %></td><td><%# Base.ToSize(Base.ToLong(Eval("Length"))) %></td><td><%# HttpUtility.HtmlEncode(Eval("OwnerName")) %></td><td><%# Eval("Last") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="<%= HttpUtility.HtmlAttributeEncode(PageUrl(Math.Max(1, Common.CurrentPageId - 1))) %>">上一页</a> <a href="<%= HttpUtility.HtmlAttributeEncode(PageUrl(Common.CurrentPageId + 1)) %>">下一页</a></p>
<% Global.Foot("Main/Template/Foot.html"); %>
