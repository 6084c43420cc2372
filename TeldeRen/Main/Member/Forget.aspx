<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Base.IsNull(Common.APP_SSOFORGET))
        {
            Response.Redirect(Common.APP_SSOFORGET);
        }
        if (Request.HttpMethod == "POST" && Current.Querys.GetString("Action") == "Forget")
        {
            CResult.CurrentResult(TeldeRen.Public.Member.Forget(Current.Querys));
            Response.Redirect(Request.RawUrl);
        }
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "找回密码"); Global.Head("Main/Template/Head.html", "Default"); Guide.Member("Main/Template/Member.html", "找回密码"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="post" action="Forget.aspx">
    <input type="hidden" name="Action" value="Forget" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>用户名 <input type="text" name="Username" /></label></p>
    <p><label>注册时的电子邮箱 <input type="text" name="Email" /></label></p>
    <p><input type="submit" value="发送密码" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
