<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Editing;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetBase");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Add": CResult.CurrentResult(TeldeRen.Manage.Extension.Add(Current.Querys)); break;
                case "Edit": CResult.CurrentResult(TeldeRen.Manage.Extension.Edit(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Extension.Delete(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Extension.aspx");
        }
        Editing = TeldeRen.Manage.Extension.Detail(Current.Querys.GetInt("ExtensionId"));
        Common.BindRepeater(TeldeRen.Manage.Extension.Extensions(), Items);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "文件类型"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Base"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<table>
<tr><th>图标</th><th>扩展名</th><th>名称</th><th></th></tr>
<asp:Repeater ID="Items" runat="server"><ItemTemplate>
<tr><td><img src="<%# Current.Virtual + Eval("SmallIcon") %>" alt="" /></td><td><%# HttpUtility.HtmlEncode(Eval("Extension")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Name")) %></td>
<td><a href="Extension.aspx?ExtensionId=<%# Eval("ExtensionId") %>">编辑</a>
<form method="post" action="Extension.aspx" style="display:inline"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="ExtensionId" value="<%# Eval("ExtensionId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<% if (Editing.GetInt("ExtensionId") > 0) { %>
<h2>编辑文件类型 <%= HttpUtility.HtmlEncode(Editing.GetString("Extension")) %></h2>
<form method="post" action="Extension.aspx" enctype="multipart/form-data">
    <input type="hidden" name="Action" value="Edit" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="ExtensionId" value="<%= Editing.GetInt("ExtensionId") %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>大图标 (JPG) <input type="file" name="LargeIcon" /></label> <label>小图标 (JPG) <input type="file" name="SmallIcon" /></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% } %>
<h2>添加文件类型</h2>
<form method="post" action="Extension.aspx">
    <input type="hidden" name="Action" value="Add" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>扩展名 <input type="text" name="Extension" size="8" /></label> <label>名称 <input type="text" name="Name" /></label></p>
    <p><input type="submit" value="添加" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
