<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected static readonly string[] Rights = { "SetNotice", "SetTags", "SetFiles", "SetUsers", "SetBase" };
    protected static readonly string[] RightNames = { "公告管理", "标签管理", "资源管理", "用户管理", "系统配置" };

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetUsers");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Add": CResult.CurrentResult(TeldeRen.Manage.Manager.Add(Current.Querys)); break;
                case "Edit": CResult.CurrentResult(TeldeRen.Manage.Manager.Edit(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Manager.Delete(Current.Querys)); break;
            }
            Response.Redirect(Request.RawUrl);
        }
        Common.BindRepeater(TeldeRen.Manage.Manager.Managers(), Managers);
    }

    /// <summary>A select of 否/是 for each right, holding the administrator's own.</summary>
    protected string RightSelects(object Row)
    {
        string Html = "<label>管理级别 <select name=\"Manage\"><option value=\"1\">普通管理员</option><option value=\"2\"" + (Row != null && Base.ToInt(DataBinder.Eval(Row, "Manage")) == 2 ? " selected" : "") + ">超级管理员</option></select></label>";
        for (int i = 0; i < Rights.Length; i++)
        {
            Html += " <label>" + RightNames[i] + " <select name=\"" + Rights[i] + "\"><option value=\"0\">否</option><option value=\"1\""
                + (Row != null && Base.ToInt(DataBinder.Eval(Row, Rights[i])) > 0 ? " selected" : "") + ">是</option></select></label>";
        }
        return Html;
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "管理员"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "User"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h2>管理员</h2>
<asp:Repeater ID="Managers" runat="server"><ItemTemplate>
<form method="post" action="Manager.aspx">
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="Username" value="<%# HttpUtility.HtmlAttributeEncode(Base.ToString(Eval("Username"))) %>" />
    <input type="hidden" name="ManagerId" value="<%# Eval("UserId") %>" />
    <p><b><%# HttpUtility.HtmlEncode(Eval("Username")) %></b> <%# RightSelects(Container.DataItem) %>
    <button type="submit" name="Action" value="Edit">保存</button> <button type="submit" name="Action" value="Delete">删除</button></p>
</form>
</ItemTemplate></asp:Repeater>
<h2>添加管理员</h2>
<form method="post" action="Manager.aspx">
    <input type="hidden" name="Action" value="Add" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>用户名 <input type="text" name="Username" /></label></p>
    <p><%= RightSelects(null) %></p>
    <p><input type="submit" value="添加" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
