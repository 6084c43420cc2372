<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Editing = new CHash();
    protected string Querys;
    protected int State;
    protected CTable Grades;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetUsers");
        CHash Forms = Current.Querys;
        if (Request.HttpMethod == "POST")
        {
            switch (Forms.GetString("Action"))
            {
                case "Create": CResult.CurrentResult(TeldeRen.Manage.User.Create(Forms)); break;
                case "Modify": CResult.CurrentResult(TeldeRen.Manage.User.Modify(Forms)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.User.Delete(Forms)); break;
                case "Covert": CResult.CurrentResult(TeldeRen.Manage.User.Covert(Forms)); break;
                case "Move": CResult.CurrentResult(TeldeRen.Manage.User.Move(Forms)); break;
                case "SetConvert": CResult.CurrentResult(TeldeRen.Manage.User.SetConvert(Forms)); break;
                case "SetPassword": CResult.CurrentResult(TeldeRen.Manage.User.SetPassword(Forms)); break;
            }
            Response.Redirect(Request.RawUrl);
        }
        State = Forms.IsNull("State") ? -1 : Forms.GetInt("State");
        Common.BindRepeater(TeldeRen.Manage.User.Users(Forms.GetString("Keyword"), State, Forms.GetInt("GradeId"), Forms.GetInt("JoinIn"), Forms.GetInt("SignIn"),
            Forms.GetString("Order"), Common.CurrentPageId, 20, out Querys), Users);
        Grades = TeldeRen.Manage.Grade.GradeSelect(0);
        if (Forms.GetInt("UserId") > 0)
        {
            Editing = TeldeRen.Manage.User.Detail(Forms.GetInt("UserId"));
            BindExtands(Editing.GetInt("UserId"), ExtandItems);
        }
    }

    protected string PageUrl(int PageId)
    {
        CHash Forms = Current.Querys;
        return "User.aspx?PageId=" + PageId + "&Keyword=" + HttpUtility.UrlEncode(Forms.GetString("Keyword")) + "&State=" + Forms.GetString("State")
            + "&GradeId=" + Forms.GetInt("GradeId") + "&JoinIn=" + Forms.GetInt("JoinIn") + "&SignIn=" + Forms.GetInt("SignIn") + "&Order=" + HttpUtility.UrlEncode(Forms.GetString("Order"));
    }
</script>
<!-- #include file="../Template/Extand.inc" -->
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "用户管理"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "User"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<form method="get" action="User.aspx">
    <label>关键字 <input type="text" name="Keyword" value="<%= HttpUtility.HtmlAttributeEncode(Current.Querys.GetString("Keyword")) %>" /></label>
    <label>状态 <select name="State"><option value="">所有</option><option value="0"<%= State == 0 ? " selected" : "" %>>未启用</option>
    <option value="1"<%= State == 1 ? " selected" : "" %>>正常</option><option value="2"<%= State == 2 ? " selected" : "" %>>冻结</option></select></label>
    <label>分组 <select name="GradeId"><option value="">所有</option>
    <%= Options(Grades, "GradeId", "FullName", Current.Querys.GetInt("GradeId")) %></select></label>
    <label><input type="text" name="JoinIn" size="3" /> 天内注册</label>
    <label><input type="text" name="SignIn" size="3" /> 天内登录</label>
    <label>排序 <select name="Order"><option value="Username Asc">用户名</option><option value="[First] Desc">注册时间</option><option value="[Last] Desc">登录时间</option></select></label>
    <input type="submit" value="查询" />
</form>
<p><%= Querys %></p>
<form method="post" action="User.aspx">
<input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<table>
<tr><th></th><th>用户名</th><th>昵称</th><th>分组</th><th>状态</th><th>空间</th><th>最后登录</th><th></th></tr>
<asp:Repeater ID="Users" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="User" value="<%# Eval("UserId") %>" /></td><td><a href="User.aspx?UserId=<%# Eval("UserId") %>"><%# HttpUtility.HtmlEncode(Eval("Username")) %></a></td>
<td><%# HttpUtility.HtmlEncode(Eval("Nick")) %></td><td><%# HttpUtility.HtmlEncode(Eval("GradeName")) %></td><td><%# TeldeRen.Manage.User.StateName(Eval("State")) %></td>
<td><%# Base.ToSize(Base.ToLong(Eval("Used"))) %> / <%# Base.ToSize(Base.ToLong(Eval("Capacity"))) %></td><td><%# Eval("Last") %></td>
<td><button type="submit" name="Action" value="Covert" formaction="User.aspx?UserId=<%# Eval("UserId") %>"><%# Base.ToInt(Eval("State")) == 2 ? "恢复" : "冻结" %></button></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p>选中的用户：<button type="submit" name="Action" value="Delete">删除</button>
移动到分组 <select name="TargetGradeId"><%= Options(Grades, "GradeId", "FullName", 0) %></select>
<button type="submit" name="Action" value="Move">移动</button></p>
</form>
<p><a href="<%= PageUrl(Math.Max(1, Common.CurrentPageId - 1)) %>">上一页</a> <a href="<%= PageUrl(Common.CurrentPageId + 1) %>">下一页</a></p>
<% if (Editing.GetInt("UserId") > 0) { %>
<h2>编辑用户 <%= HttpUtility.HtmlEncode(Editing.GetString("Username")) %></h2>
<form method="post" action="User.aspx?UserId=<%= Editing.GetInt("UserId") %>">
    <input type="hidden" name="Action" value="Modify" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="UserId" value="<%= Editing.GetInt("UserId") %>" />
    <p><label>昵称 <input type="text" name="Nick" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Nick")) %>" /></label></p>
    <p><label>电子邮箱 <input type="text" name="Email" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Email")) %>" /></label></p>
    <% DateTime Birthday = Editing.GetDateTime("Birthday"); %>
    <p>出生日期 <input type="text" name="BirthdayYear" size="4" value="<%= Birthday == DateTime.MinValue ? "" : Birthday.Year.ToString() %>" />年
    <input type="text" name="BirthdayMonth" size="2" value="<%= Birthday == DateTime.MinValue ? "" : Birthday.Month.ToString() %>" />月
    <input type="text" name="BirthdayDay" size="2" value="<%= Birthday == DateTime.MinValue ? "" : Birthday.Day.ToString() %>" />日</p>
    <p><label>分组 <select name="GradeId"><%= Options(Grades, "GradeId", "FullName", Editing.GetInt("GradeId")) %></select></label></p>
    <asp:Repeater ID="ExtandItems" runat="server"><ItemTemplate>
    <p><label for="Extand_Item_<%# Eval("ExtandId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></label> <%# ExtandHtml(Eval("ExtandId"), Eval("Type"), Eval("Html")) %></p>
    </ItemTemplate></asp:Repeater>
    <p><input type="submit" value="保存" /></p>
</form>
<form method="post" action="User.aspx?UserId=<%= Editing.GetInt("UserId") %>">
    <input type="hidden" name="Action" value="SetPassword" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="UserId" value="<%= Editing.GetInt("UserId") %>" />
    <p><label>新密码 <input type="password" name="Password" /></label> <input type="submit" value="重设密码" /></p>
</form>
<% } %>
<h2>创建用户</h2>
<form method="post" action="User.aspx">
    <input type="hidden" name="Action" value="Create" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>用户名（多个用逗号或换行分隔） <textarea name="Username" rows="3" cols="32"></textarea></label></p>
    <p><label>密码 <input type="password" name="Password" /></label></p>
    <p><label>分组 <select name="GradeId"><%= Options(Grades, "GradeId", "FullName", 0) %></select></label></p>
    <p><input type="submit" value="创建" /></p>
</form>
<h2>冻结长时间未登录用户</h2>
<form method="post" action="User.aspx">
    <input type="hidden" name="Action" value="SetConvert" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><input type="text" name="SignIn" size="4" /> 天内未登录的用户 <input type="submit" value="冻结" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
