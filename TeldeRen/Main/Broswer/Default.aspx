<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected int UserId;
    protected int StorageId;
    protected int FolderId;
    protected string Self;
    protected CHash Folder;
    protected string Back;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Common.APP_CANBROSWER) Common.NedTicket(true, "");
        UserId = Common.GetTicket(true).GetInt("UserId");
        StorageId = Base.ToInt(Request.QueryString["StorageId"]);
        FolderId = Base.ToInt(Request.QueryString["FolderId"]);
        Self = "Default.aspx?StorageId=" + StorageId + "&FolderId=" + FolderId;
        Back = "FromStorageId=" + StorageId + "&amp;FromFolderId=" + FolderId;
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "CreateFolder": CResult.CurrentResult(TeldeRen.Public.Folder.Create(Current.Querys)); break;
                case "EditFolder": CResult.CurrentResult(TeldeRen.Public.Folder.Edit(Current.Querys)); break;
                case "Rename": CResult.CurrentResult(TeldeRen.Public._File.Rename(Current.Querys)); break;
                case "SetTags": CResult.CurrentResult(TeldeRen.Public._File.SetTags(Current.Querys)); break;
                case "SetAttribute": CResult.CurrentResult(TeldeRen.Public._File.SetAttribute(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Broswer/" + Self);
        }
        Folder = TeldeRen.Public.Folder.Detail(FolderId);
        if (StorageId > 0)
        {
            Common.BindRepeater(TeldeRen.Public.Resource.GetListItems(StorageId, FolderId, UserId, Current.Querys.GetString("Order"), Common.CurrentPageId, 20), Resources);
        }
        Common.BindRepeater(TeldeRen.Manage.Attribute.Attributes(false), Attributes);
    }

    /// <summary>The folders below Parent of the open storage that the member may write to, as options at every depth.</summary>
    protected string Targets(int Parent, string Indent)
    {
        CTable Items = TeldeRen.Public.Resource.GetTreeItems(StorageId, Parent, UserId, 1, 0);
        string Html = string.Empty;
        for (int i = 0; i < Items.Count; i++)
        {
            Html += "<option value=\"" + Items[i].GetInt("FolderId") + "\">" + Indent + HttpUtility.HtmlEncode(Items[i].GetString("Name")) + "</option>" + Targets(Items[i].GetInt("FolderId"), Indent + "　");
        }
        return Html;
    }

    /// <summary>The storages, and below the open one its folders, each open folder on the way (Resource.GetTreePath) unfolded.</summary>
    protected string Tree(int Storage, int Parent)
    {
        string Open = Storage > 0 ? TeldeRen.Public.Resource.GetTreePath(StorageId, FolderId) : string.Empty;
        CTable Items = TeldeRen.Public.Resource.GetTreeItems(Storage, Parent, UserId, 0, 0);
        string Html = string.Empty;
        for (int i = 0; i < Items.Count; i++)
        {
            int Id = Storage > 0 ? Items[i].GetInt("FolderId") : Items[i].GetInt("StorageId");
            int Into = Storage > 0 ? Storage : Id;
            Html += "<li><a href=\"Default.aspx?StorageId=" + Into + "&amp;FolderId=" + (Storage > 0 ? Id : 0) + "\">" + HttpUtility.HtmlEncode(Items[i].GetString("Name")) + "</a>";
            if (Storage <= 0 && Id == StorageId) Html += Tree(StorageId, 0);
            else if (Storage > 0 && Open.Contains("FolderId:" + Id + "}")) Html += Tree(Storage, Id);
            Html += "</li>";
        }
        return Html == string.Empty ? string.Empty : "<ul>" + Html + "</ul>";
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "资源"); Global.Head("Main/Template/Head.html", "Broswer"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<div id="tree"><%= Tree(0, 0) %></div>
<% if (StorageId > 0) { %>
<p id="path"><%= TeldeRen.Public._File.ParentPath(StorageId, FolderId, "<a href=\"Default.aspx?StorageId={0}&amp;FolderId={1}\">{2}</a>", " &gt; <a href=\"Default.aspx?StorageId={0}&amp;FolderId={1}\">{2}</a>") %></p>
<p><a href="Upload.aspx?StorageId=<%= StorageId %>&amp;ParentId=<%= FolderId %>">上传文件</a></p>
<form method="post" action="<%= Self %>">
<input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<table>
<tr><th></th><th></th><th><a href="<%= Self %>&amp;Order=Name+Asc">名称</a></th><th><a href="<%= Self %>&amp;Order=Length+Desc">大小</a></th><th>上传者</th><th><a href="<%= Self %>&amp;Order=Last+Desc">更新时间</a></th></tr>
<asp:Repeater ID="Resources" runat="server"><ItemTemplate>
<tr><td><input type="checkbox" name="Resources" value="<%# Eval("ResourceId") %>_<%# Eval("ResourceType") %>" /></td>
<td><img src="<%# Current.Virtual + TeldeRen.Public._File.ThumbUrl(Eval("Thumb"), Eval("Extension"), Eval("ResourceType")) %>" width="48" height="48" alt="" /></td>
<td><%# Base.ToInt(Eval("ResourceType")) == 3 ? "<a href=\"File.aspx?FileId=" + Eval("ResourceId") + "\">" + HttpUtility.HtmlEncode(Eval("Name")) + "</a>"
    : "<a href=\"Default.aspx?StorageId=" + Eval("StorageId") + "&amp;FolderId=" + Eval("ResourceId") + "\">" + HttpUtility.HtmlEncode(Eval("Name")) + "</a>" %></td>
<td><%# Base.ToSize(Base.ToLong(Eval("Length"))) %></td><td><%# HttpUtility.HtmlEncode(Eval("OwnerName")) %></td><td><%# Eval("Last") %></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="<%= Self %>&amp;PageId=<%= Math.Max(1, Common.CurrentPageId - 1) %>">上一页</a> <a href="<%= Self %>&amp;PageId=<%= Common.CurrentPageId + 1 %>">下一页</a></p>
<h3>选中的文件</h3>
<p><label>改名为 <input type="text" name="Name" /></label> <label>起始编号 <input type="text" name="Numeric" value="1" size="3" /></label>
<button type="submit" name="Action" value="Rename">批量改名</button></p>
<p><label>添加标签 <input type="text" name="AddTags" /></label> <label>取消标签 <input type="text" name="CancelTags" /></label>
<button type="submit" name="Action" value="SetTags">设置标签</button></p>
<asp:Repeater ID="Attributes" runat="server"><ItemTemplate>
<p><label for="Attribute_Item_<%# Eval("AttributeId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></label> <%# Base.ToString(Eval("Html")).Replace("{0}", Base.ToString(Eval("AttributeId"))) %></p>
</ItemTemplate></asp:Repeater>
<p><button type="submit" name="Action" value="SetAttribute">设置扩展属性</button></p>
<p><button type="submit" name="Action" value="Delete" formaction="Thread.aspx?<%= Back %>">删除</button>
<button type="submit" name="Action" value="Rotate" formaction="Thread.aspx?RotateMode=0&amp;<%= Back %>">向左旋转</button>
<button type="submit" name="Action" value="Rotate" formaction="Thread.aspx?RotateMode=1&amp;<%= Back %>">向右旋转</button>
<button type="submit" name="Action" value="Send" formaction="../Personal/Message.aspx">发送给他人</button></p>
<p>目标：存储设备 <select name="StorageId"><%= Options(TeldeRen.Public.Resource.GetTreeItems(0, 0, UserId, 1, 0), "StorageId", "Name", StorageId) %></select>
文件夹 <select name="ParentId"><option value="0">根目录</option><%= Targets(0, "") %></select>
<button type="submit" name="Action" value="MoveTo" formaction="Thread.aspx?<%= Back %>">移动</button>
<button type="submit" name="Action" value="CopyTo" formaction="Thread.aspx?<%= Back %>">复制</button></p>
</form>
<h3>新建文件夹</h3>
<form method="post" action="<%= Self %>">
    <input type="hidden" name="Action" value="CreateFolder" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="ParentId" value="<%= FolderId %>" />
    <p><label>名称 <input type="text" name="Name" /></label> <input type="submit" value="新建" /></p>
</form>
<% if (Folder.GetInt("FolderId") > 0) { %>
<h3>文件夹 <%= HttpUtility.HtmlEncode(Folder.GetString("Name")) %></h3>
<form method="post" action="<%= Self %>">
    <input type="hidden" name="Action" value="EditFolder" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Folder.GetString("Name")) %>" /></label>
    <label>备注 <input type="text" name="Remark" value="<%= HttpUtility.HtmlAttributeEncode(Folder.GetString("Remark")) %>" /></label> <input type="submit" value="保存" /></p>
</form>
<% } %>
<% } %>
<% Global.Foot("Main/Template/Foot.html"); %>
