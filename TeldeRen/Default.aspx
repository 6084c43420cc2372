<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Common.BindRepeater(TeldeRen.Manage.Notice.Notices(10, Common.GetTicket(true).GetInt("UserId"), 0), Notices);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", Common.APP_NAME); Global.Head("Main/Template/Head.html", "Default"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h1><%= HttpUtility.HtmlEncode(Common.APP_NAME) %></h1>
<h2>公告</h2>
<asp:Repeater ID="Notices" runat="server">
    <ItemTemplate><div class="notice"><h3><%# HttpUtility.HtmlEncode(Eval("Name")) %></h3><p><%# Base.ToHTML(Base.ToString(Eval("Remark"))) %></p></div></ItemTemplate>
</asp:Repeater>
<% Global.Foot("Main/Template/Foot.html"); %>
