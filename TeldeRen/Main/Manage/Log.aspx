<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected string Querys;
    protected CTable Users;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "Manage");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "BackUp": CResult.CurrentResult(TeldeRen.Manage.Log.BackUp(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Log.Delete(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Log.aspx");
        }
        string UserQuerys;
        Users = TeldeRen.Manage.User.Users("", -1, 0, 0, 0, "Username Asc", 1, 1000, out UserQuerys);
        Common.BindRepeater(TeldeRen.Manage.Log.Logs(Common.LogOwnerId, Current.Querys.GetInt("GradeId"), Current.Querys.GetInt("ObjectId"), Current.Querys.GetInt("ObjectType"),
            Common.LogStart, Common.LogEnd, Common.CurrentPageId, out Querys), Logs);
    }

    protected string PageUrl(int PageId)
    {
        CHash Forms = Current.Querys;
        return "Log.aspx?PageId=" + PageId + "&OwnerId=" + Forms.GetString("OwnerId") + "&GradeId=" + Forms.GetInt("GradeId") + "&ObjectId=" + Forms.GetInt("ObjectId")
            + "&ObjectType=" + Forms.GetInt("ObjectType") + "&Start=" + Common.LogStart + "&End=" + Common.LogEnd;
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "系统日志"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Log"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="get" action="Log.aspx">
    <label>用户 <select name="OwnerId"><option value="">所有</option><option value="0"<%= Common.LogOwnerId == 0 ? " selected" : "" %>>匿名访客</option>
    <option value="<%= Common.GetTicket(true).GetInt("UserId") %>"<%= Common.LogOwnerId == Common.GetTicket(true).GetInt("UserId") ? " selected" : "" %>><%= HttpUtility.HtmlEncode(Common.GetTicket(true).GetString("Nick")) %></option>
    <%= Options(Users, "UserId", "Nick", Common.LogOwnerId) %></select></label>
    <label>用户分组 <select name="GradeId"><option value="">所有</option><%= Options(TeldeRen.Manage.Grade.GradeSelect(0), "GradeId", "FullName", Current.Querys.GetInt("GradeId")) %></select></label>
    <label>对象 <select name="ObjectType"><option value="">所有</option><%= Options(1, 14, TeldeRen.Manage.Log.ObjectTypeName, Current.Querys.GetInt("ObjectType")) %></select></label>
    <label>对象编号 <input type="text" name="ObjectId" size="4" value="<%= Current.Querys.GetInt("ObjectId") > 0 ? Current.Querys.GetInt("ObjectId").ToString() : "" %>" /></label>
    <label>从 <input type="text" name="Start" value="<%= Common.LogStart %>" /></label>
    <label>到 <input type="text" name="End" value="<%= Common.LogEnd %>" /></label>
    <input type="submit" value="查询" />
</form>
<p><%= Querys %></p>
<table>
<tr><th>时间</th><th>用户</th><th>对象</th><th>内容</th><th>IP</th></tr>
<asp:Repeater ID="Logs" runat="server"><ItemTemplate>
<tr><td><%# Eval("Time") %></td><td><%# HttpUtility.HtmlEncode(Eval("OwnerName")) %></td><td><%# TeldeRen.Manage.Log.ObjectTypeName(Eval("ObjectType")) %></td>
<td><%# HttpUtility.HtmlEncode(string.Format(Base.ToString(Eval("Text")), Eval("OwnerName"), Eval("ObjectName"))) %></td><td><%# Eval("OwnerIP") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="<%= PageUrl(Math.Max(1, Common.CurrentPageId - 1)) %>">上一页</a> <a href="<%= PageUrl(Common.CurrentPageId + 1) %>">下一页</a></p>
<h2>备份日志</h2>
<form method="post" action="Log.aspx">
    <input type="hidden" name="Action" value="BackUp" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>从 <input type="text" name="BackStart" value="<%= Common.LogStart %>" /></label> <label>到 <input type="text" name="BackEnd" value="<%= DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") %>" /></label>
    <input type="submit" value="备份到 Data/BackUp" /></p>
</form>
<h2>删除日志</h2>
<form method="post" action="Log.aspx">
    <input type="hidden" name="Action" value="Delete" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>从 <input type="text" name="DeleteStart" value="<%= Common.LogStart %>" /></label> <label>到 <input type="text" name="DeleteEnd" value="<%= DateTime.Now.AddDays(1).ToString("yyyy-MM-dd") %>" /></label>
    <input type="submit" value="删除" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
