<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash UserRow;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(true, "");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "SetInfo": CResult.CurrentResult(TeldeRen.Personal.Base.SetInfo(Current.Querys)); break;
                case "SetSafe": CResult.CurrentResult(TeldeRen.Personal.Base.SetSafe(Current.Querys)); break;
                case "SetHeader": CResult.CurrentResult(TeldeRen.Personal.Base.SetHeader(Current.Querys)); break;
                case "ClearHeader": CResult.CurrentResult(TeldeRen.Personal.Base.ClearHeader(Current.Querys)); break;
            }
            Response.Redirect(Request.RawUrl);
        }
        UserRow = TeldeRen.Personal.Base.Ticket;
        BindExtands(UserRow.GetInt("UserId"), ExtandItems);
    }
</script>
<!-- #include file="../Template/Extand.inc" -->
<% Global.Meta("Main/Template/Meta.html", "个人资料"); Global.Head("Main/Template/Head.html", "Personal"); Guide.Personal("Main/Template/Personal.html", "Info"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h2>基本资料</h2>
<form method="post" action="Info.aspx">
    <input type="hidden" name="Action" value="SetInfo" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p>用户名 <%= HttpUtility.HtmlEncode(UserRow.GetString("Username")) %>，分组 <%= HttpUtility.HtmlEncode(UserRow.GetString("GradeName")) %>，空间 <%= Base.ToSize(UserRow.GetLong("Used")) %> / <%= Base.ToSize(UserRow.GetLong("Capacity")) %></p>
    <p><label>昵称 <input type="text" name="Nick" value="<%= HttpUtility.HtmlAttributeEncode(UserRow.GetString("Nick")) %>" /></label></p>
    <% DateTime Birthday = UserRow.GetDateTime("Birthday"); %>
    <p>出生日期 <input type="text" name="BirthdayYear" size="4" value="<%= Birthday == DateTime.MinValue ? "" : Birthday.Year.ToString() %>" />年
    <input type="text" name="BirthdayMonth" size="2" value="<%= Birthday == DateTime.MinValue ? "" : Birthday.Month.ToString() %>" />月
    <input type="text" name="BirthdayDay" size="2" value="<%= Birthday == DateTime.MinValue ? "" : Birthday.Day.ToString() %>" />日</p>
    <asp:Repeater ID="ExtandItems" runat="server"><ItemTemplate>
    <p><label for="Extand_Item_<%# Eval("ExtandId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></label> <%# ExtandHtml(Eval("ExtandId"), Eval("Type"), Eval("Html")) %></p>
    </ItemTemplate></asp:Repeater>
    <p><input type="submit" value="保存资料" /></p>
</form>
<h2>密码安全</h2>
<form method="post" action="Info.aspx">
    <input type="hidden" name="Action" value="SetSafe" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>旧密码 <input type="password" name="OldPassword" /></label></p>
    <p><label>新密码 <input type="password" name="Password" /></label></p>
    <p><label>电子邮箱 <input type="text" name="Email" value="<%= HttpUtility.HtmlAttributeEncode(UserRow.GetString("Email")) %>" /></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<h2>头像</h2>
<% if (!UserRow.IsNull("Header")) { %><p><img id="header" src="<%= Current.Virtual + UserRow.GetString("Header") %>" alt="头像" /></p><% } %>
<form method="post" action="Info.aspx" enctype="multipart/form-data">
    <input type="hidden" name="Action" value="SetHeader" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><input type="file" name="Header" /> 裁剪位置：上 <input type="text" name="CutTop" value="0" size="4" /> 左 <input type="text" name="CutLeft" value="0" size="4" /></p>
    <p><input type="submit" value="上传头像" /></p>
</form>
<form method="post" action="Info.aspx">
    <input type="hidden" name="Action" value="ClearHeader" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><input type="submit" value="清除头像" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
