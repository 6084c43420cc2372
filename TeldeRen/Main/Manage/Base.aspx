<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetBase");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Modify": CResult.CurrentResult(TeldeRen.Manage.Config.Modify(Current.Querys)); break;
                case "Reset": CResult.CurrentResult(TeldeRen.Manage.Config.Reset(Current.Querys)); break;
            }
            Response.Redirect(Request.RawUrl);
        }
    }

    protected string Checked(bool Value)
    {
        return Value ? " checked" : "";
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "系统配置"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Base"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="post" action="Base.aspx">
    <input type="hidden" name="Action" value="Modify" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>系统名称 <input type="text" name="Name" size="48" value="<%= HttpUtility.HtmlAttributeEncode(Common.APP_NAME) %>" /></label></p>
    <p><label>序列号 <input type="text" name="SerialId" size="48" value="<%= HttpUtility.HtmlAttributeEncode(Common.APP_SERIALID) %>" /></label></p>
    <p><label><input type="checkbox" name="Default" value="true"<%= Checked(Common.APP_DEFAULT) %> /> 使用默认首页</label></p>
    <p><label><input type="checkbox" name="NoRobots" value="true"<%= Checked(Common.APP_DISABLEDROBOT) %> /> 禁止搜索引擎收录 (robots.txt)</label></p>
    <p><label><input type="checkbox" name="UnJoinIn" value="true"<%= Checked(Common.APP_UNJOININ) %> /> 关闭新用户注册</label></p>
    <p><label><input type="checkbox" name="CanBroswer" value="true"<%= Checked(Common.APP_CANBROSWER) %> /> 允许匿名访客浏览资源</label></p>
    <p><label>SMTP 服务器 <input type="text" name="SmtpServer" value="<%= HttpUtility.HtmlAttributeEncode(Common.APP_SMTPSERVER) %>" /></label></p>
    <p><label>发信邮箱 <input type="text" name="SmtpEmail" value="<%= HttpUtility.HtmlAttributeEncode(Common.APP_SMTPEMAIL) %>" /></label></p>
    <p><label>SMTP 用户名 <input type="text" name="SmtpUsername" value="<%= HttpUtility.HtmlAttributeEncode(Common.APP_SMTPUSERNAME) %>" /></label></p>
    <p><label>SMTP 密码 <input type="password" name="SmtpPassword" value="<%= HttpUtility.HtmlAttributeEncode(Common.APP_SMTPPASSWORD) %>" /></label></p>
    <p><input type="submit" value="保存配置" /></p>
</form>
<form method="post" action="Base.aspx">
    <input type="hidden" name="Action" value="Reset" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><input type="submit" value="恢复默认配置" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
