<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(true, "");
        int UserId = Common.GetTicket(true).GetInt("UserId");
        Common.BindRepeater(TeldeRen.Personal.Message.News(5, UserId), Messages);
        Common.BindRepeater(TeldeRen.Personal.Log.News(10, UserId), Logs);
        Common.BindRepeater(TeldeRen.Manage.Notice.Notices(5, UserId, 0), Notices);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "个人空间"); Global.Head("Main/Template/Head.html", "Personal"); Guide.Personal("Main/Template/Personal.html", "Default"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h2>未读消息</h2>
<ul><asp:Repeater ID="Messages" runat="server"><ItemTemplate>
    <li><a href="Message.aspx?MessageId=<%# Eval("MessageId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a> 来自 <%# HttpUtility.HtmlEncode(Eval("SendName")) %></li>
</ItemTemplate></asp:Repeater></ul>
<h2>最新动态</h2>
<ul><asp:Repeater ID="Logs" runat="server"><ItemTemplate>
    <li><%# Eval("Time") %> <%# HttpUtility.HtmlEncode(string.Format(Base.ToString(Eval("Text")), Eval("OwnerName"), Eval("ObjectName"))) %></li>
</ItemTemplate></asp:Repeater></ul>
<h2>公告</h2>
<ul><asp:Repeater ID="Notices" runat="server"><ItemTemplate>
    <li><%# HttpUtility.HtmlEncode(Eval("Name")) %>：<%# Base.ToHTML(Base.ToString(Eval("Remark"))) %></li>
</ItemTemplate></asp:Repeater></ul>
<% Global.Foot("Main/Template/Foot.html"); %>
