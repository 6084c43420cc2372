<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="Chukeh.Security" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Stat;
    protected Accredit Accredit;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "Manage");
        Stat = TeldeRen.Manage.Config.Stat();
        Accredit = Common.APP_ACCREDIT;
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "系统管理"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Default"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h2>系统统计</h2>
<table>
<tr><th>存储设备</th><th>文件夹</th><th>文件</th><th>标签</th><th>用户</th></tr>
<tr id="stat"><td><%= Stat.GetInt("Storages") %></td><td><%= Stat.GetInt("Folders") %></td><td><%= Stat.GetInt("Files") %></td><td><%= Stat.GetInt("Tags") %></td><td><%= Stat.GetInt("Users") %></td></tr>
</table>
<p><a href="<%= HttpUtility.HtmlAttributeEncode(TeldeRen.Manage.Config.VersionUrl(Stat.GetInt("Storages"), Stat.GetInt("Folders"), Stat.GetInt("Files"), Stat.GetInt("Tags"), Stat.GetInt("Users"))) %>">检查新版本</a></p>
<h2>授权信息</h2>
<p id="accredit"><%= Accredit.State == 2 ? "试用版" : "正式版" %>，用户上限 <%= Accredit.Users %> 个，文件上限 <%= Accredit.Files %> 个，到期 <%= Accredit.Expiration.ToString("yyyy-MM-dd") %></p>
<p>图片应用 <%= Accredit.Image ? "已授权" : "未授权" %>，音频应用 <%= Accredit.Sound ? "已授权" : "未授权" %>，视频应用 <%= Accredit.Video ? "已授权" : "未授权" %>，
文档应用 <%= Accredit.Document ? "已授权" : "未授权" %>，软件应用 <%= Accredit.Soft ? "已授权" : "未授权" %>，客户端 <%= Accredit.Client ? "已授权" : "未授权" %></p>
<% Global.Foot("Main/Template/Foot.html"); %>
