<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected string Querys;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(true, "");
        Common.BindRepeater(TeldeRen.Personal.Log.Logs(Common.GetTicket(true).GetInt("UserId"), TeldeRen.Personal.Log.Start, TeldeRen.Personal.Log.End, Common.CurrentPageId, out Querys), Logs);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "我的日志"); Global.Head("Main/Template/Head.html", "Personal"); Guide.Personal("Main/Template/Personal.html", "Log"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="get" action="Log.aspx">
    <label>从 <input type="text" name="Start" value="<%= TeldeRen.Personal.Log.Start %>" /></label>
    <label>到 <input type="text" name="End" value="<%= TeldeRen.Personal.Log.End %>" /></label>
    <input type="submit" value="查询" />
</form>
<p><%= Querys %></p>
<table>
<tr><th>时间</th><th>对象</th><th>内容</th><th>IP</th></tr>
<asp:Repeater ID="Logs" runat="server"><ItemTemplate>
<tr><td><%# Eval("Time") %></td><td><%# TeldeRen.Personal.Log.ObjectTypeName(Eval("ObjectType")) %></td>
<td><%# HttpUtility.HtmlEncode(string.Format(Base.ToString(Eval("Text")), Eval("OwnerName"), Eval("ObjectName"))) %></td><td><%# Eval("OwnerIP") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="Log.aspx?PageId=<%= Math.Max(1, Common.CurrentPageId - 1) %>&amp;Start=<%= TeldeRen.Personal.Log.Start %>&amp;End=<%= TeldeRen.Personal.Log.End %>">上一页</a>
<a href="Log.aspx?PageId=<%= Common.CurrentPageId + 1 %>&amp;Start=<%= TeldeRen.Personal.Log.Start %>&amp;End=<%= TeldeRen.Personal.Log.End %>">下一页</a></p>
<% Global.Foot("Main/Template/Foot.html"); %>
