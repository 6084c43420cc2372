<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Editing;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetFiles");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Create": CResult.CurrentResult(TeldeRen.Manage.Storage.Create(Current.Querys)); break;
                case "Modify": CResult.CurrentResult(TeldeRen.Manage.Storage.Modify(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Storage.Delete(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Storage.aspx");
        }
        Editing = TeldeRen.Manage.Storage.Detail(Current.Querys.GetInt("StorageId"));
        Common.BindRepeater(TeldeRen.Manage.Storage.Storages(), Items);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "存储设备"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Storage"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<table>
<tr><th>名称</th><th>路径</th><th>状态</th><th>容量</th><th>已用</th><th></th></tr>
<asp:Repeater ID="Items" runat="server"><ItemTemplate>
<tr><td><%# HttpUtility.HtmlEncode(Eval("Name")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Path")) %></td><td><%# TeldeRen.Manage.Storage.StateName(Eval("State")) %></td>
<td><%# TeldeRen.Manage.Storage.CapacityName(Eval("Capacity")) %></td><td><%# TeldeRen.Manage.Storage.CapacityName(Eval("Used")) %> (<%# TeldeRen.Manage.Storage.PrecentName(Eval("Capacity"), Eval("Used")) %>%)</td>
<td><a href="Storage.aspx?StorageId=<%# Eval("StorageId") %>">编辑</a> <a href="Popem.aspx?ResourceId=<%# Eval("StorageId") %>&amp;ResourceType=1">权限</a>
<form method="post" action="Storage.aspx" style="display:inline"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="StorageId" value="<%# Eval("StorageId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<h2><%= Editing.GetInt("StorageId") > 0 ? "编辑" : "创建" %>存储设备</h2>
<form method="post" action="Storage.aspx">
    <input type="hidden" name="Action" value="<%= Editing.GetInt("StorageId") > 0 ? "Modify" : "Create" %>" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="StorageId" value="<%= Editing.GetInt("StorageId") %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>本机文件夹路径 <input type="text" name="Path" size="48" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Path")) %>" /></label></p>
    <p><label>容量 (MB) <input type="text" name="Capacity" value="<%= Editing.GetLong("Capacity") / 1024 / 1024 %>" /></label></p>
    <p><label>备注 <textarea name="Remark" rows="3" cols="48"><%= HttpUtility.HtmlEncode(Editing.GetString("Remark")) %></textarea></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
