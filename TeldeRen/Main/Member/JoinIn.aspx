<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Base.IsNull(Common.APP_SSOJOININ))
        {
            Response.Redirect(Common.APP_SSOJOININ);
        }
        if (Request.HttpMethod == "POST" && Current.Querys.GetString("Action") == "JoinIn")
        {
            CResult Result = Common.APP_UNJOININ ? new CResult(6, "系统已关闭新用户注册") : TeldeRen.Public.Member.JoinIn(Current.Querys);
            CResult.CurrentResult(Result);
            Response.Redirect(Result.Result == 0 ? Current.Virtual + "Main/Member/SignIn.aspx" : Request.RawUrl);
        }
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "注册新用户"); Global.Head("Main/Template/Head.html", "Default"); Guide.Member("Main/Template/Member.html", "注册新用户"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<% if (Common.APP_UNJOININ) { %>
<p class="error">系统已关闭新用户注册</p>
<% } else { %>
<form method="post" action="JoinIn.aspx">
    <input type="hidden" name="Action" value="JoinIn" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>用户名 <input type="text" name="Username" /></label></p>
    <p><label>密码 <input type="password" name="Password" /></label></p>
    <p><label>昵称 <input type="text" name="Nick" /></label></p>
    <p><label>电子邮箱 <input type="text" name="Email" /></label></p>
    <p>出生日期 <input type="text" name="BirthdayYear" size="4" />年 <input type="text" name="BirthdayMonth" size="2" />月 <input type="text" name="BirthdayDay" size="2" />日</p>
    <p><input type="submit" value="注册" /></p>
</form>
<% } %>
<% Global.Foot("Main/Template/Foot.html"); %>
