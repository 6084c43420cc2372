<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected static readonly string[] Rights = { "PopemRead", "PopemDownload", "PopemCreate", "PopemWrite", "PopemEdit" };
    protected static readonly string[] RightNames = { "浏览", "下载", "创建文件夹", "上传", "编辑" };
    protected int ResourceId;
    protected int ResourceType;
    protected string Self;
    protected CHash Owner;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(false, "SetFiles");
        ResourceId = Current.Querys.GetInt("ResourceId");
        ResourceType = Current.Querys.GetInt("ResourceType");
        Self = "Popem.aspx?ResourceId=" + ResourceId + "&ResourceType=" + ResourceType;
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Set": CResult.CurrentResult(TeldeRen.Manage.Popem.Set(Current.Querys)); break;
                case "Remove": CResult.CurrentResult(TeldeRen.Manage.Popem.Remove(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/" + Self);
        }
        switch (ResourceType)
        {
            case 1: Common.BindRepeater(TeldeRen.Manage.Storage.GetPopems(ResourceId), Popems); break;
            case 2: Common.BindRepeater(TeldeRen.Public.Folder.GetPopems(ResourceId), Popems); break;
            case 4: Common.BindRepeater(TeldeRen.Manage.Notice.GetPopems(ResourceId), Popems); break;
        }
        Common.BindRepeater(TeldeRen.Manage.Popem.Owners(Current.Querys.GetInt("GradeId")), Owners);
        Owner = TeldeRen.Manage.Popem.Detail(Current.Querys.GetInt("OwnerId"), Current.Querys.GetInt("OwnerType"), ResourceId, ResourceType);
    }

    protected string RightList(object Row)
    {
        string Text = string.Empty;
        for (int i = 0; i < Rights.Length; i++) if (Base.ToInt(DataBinder.Eval(Row, Rights[i])) > 0) Text += RightNames[i] + " ";
        return Text;
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "权限设置"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Storage"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h2>已设置的权限</h2>
<table>
<tr><th>对象</th><th>权限</th><th></th></tr>
<asp:Repeater ID="Popems" runat="server"><ItemTemplate>
<tr><td><%# HttpUtility.HtmlEncode(Eval("OwnerName")) %><%# Base.ToInt(Eval("OwnerType")) == 2 ? "（用户分组）" : "" %></td><td><%# RightList(Container.DataItem) %></td>
<td><a href="<%= Self %>&amp;OwnerId=<%# Eval("OwnerId") %>&amp;OwnerType=<%# Eval("OwnerType") %>&amp;OwnerName=<%# HttpUtility.UrlEncode(Base.ToString(Eval("OwnerName"))) %>">修改</a>
<form method="post" action="<%= Self %>" style="display:inline"><input type="hidden" name="Action" value="Remove" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="OwnerId" value="<%# Eval("OwnerId") %>" /><input type="hidden" name="OwnerType" value="<%# Eval("OwnerType") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<h2>选择对象</h2>
<ul>
<asp:Repeater ID="Owners" runat="server"><ItemTemplate>
<li><a href="<%= Self %>&amp;GradeId=<%= Current.Querys.GetInt("GradeId") %>&amp;OwnerId=<%# Eval("OwnerId") %>&amp;OwnerType=<%# Eval("OwnerType") %>&amp;OwnerName=<%# HttpUtility.UrlEncode(Base.ToString(Eval("OwnerName"))) %>"><%# HttpUtility.HtmlEncode(Eval("OwnerName")) %></a>
<%# Base.ToInt(Eval("OwnerType")) == 2 && Base.ToInt(Eval("OwnerId")) > 0 ? "（用户分组，<a href=\"" + Self + "&amp;GradeId=" + Eval("OwnerId") + "\">展开</a>）" : "" %></li>
</ItemTemplate></asp:Repeater>
</ul>
<% if (!Current.Querys.IsNull("OwnerType")) { %>
<h2>设置 <%= HttpUtility.HtmlEncode(Current.Querys.GetString("OwnerName")) %> 的权限</h2>
<form method="post" action="<%= Self %>">
    <input type="hidden" name="Action" value="Set" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="OwnerId" value="<%= Current.Querys.GetInt("OwnerId") %>" />
    <input type="hidden" name="OwnerType" value="<%= Current.Querys.GetInt("OwnerType") %>" />
    <input type="hidden" name="OwnerName" value="<%= HttpUtility.HtmlAttributeEncode(Current.Querys.GetString("OwnerName")) %>" />
    <p><% for (int i = 0; i < Rights.Length; i++) { %><label><input type="checkbox" name="<%= Rights[i] %>" value="1"<%= Owner.GetInt(Rights[i]) > 0 ? " checked" : "" %> /> <%= RightNames[i] %></label> <% } %></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% } %>
<% Global.Foot("Main/Template/Foot.html"); %>
