<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.HttpMethod == "POST")
        {
            CResult Result;
            switch (Current.Querys.GetString("Action"))
            {
                case "SignOut":
                    CResult.CurrentResult(TeldeRen.Public.Member.SignOut(Current.Querys));
                    Response.Redirect(Current.Virtual + "Main/Member/SignIn.aspx");
                    break;
                case "SignIn":
                    Result = TeldeRen.Public.Member.SignIn(Current.Querys);
                    CResult.CurrentResult(Result);
                    if (Result.Result == 0) Response.Redirect(Common.GetReturnUrl(Current.Virtual + "Main/Personal/Default.aspx"));
                    if (Result.Result == -1) Response.Redirect(Current.Virtual + "Main/Personal/Info.aspx");
                    Response.Redirect(Request.RawUrl);
                    break;
            }
        }
        else if (!Base.IsNull(Common.APP_SSOSIGNIN))
        {
            Response.Redirect(Common.APP_SSOSIGNIN);
        }
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "用户登录"); Global.Head("Main/Template/Head.html", "Default"); Guide.Member("Main/Template/Member.html", "用户登录"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="post" action="<%= HttpUtility.HtmlAttributeEncode(Request.RawUrl) %>">
    <input type="hidden" name="Action" value="SignIn" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>用户名 <input type="text" name="Username" /></label></p>
    <p><label>密码 <input type="password" name="Password" /></label></p>
    <p><label><input type="checkbox" name="Remember" value="Remember" /> 两周内自动登录</label></p>
    <p><input type="submit" value="登录" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
