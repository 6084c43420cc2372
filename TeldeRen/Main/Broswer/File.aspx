<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash FileRow;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Common.APP_CANBROSWER) Common.NedTicket(true, "");
        if (Request.HttpMethod == "POST")
        {
            CResult.CurrentResult(TeldeRen.Public._File.Edit(Current.Querys));
            Response.Redirect(Request.RawUrl);
        }
        TeldeRen.Public._File.Visit(Current.Querys);
        FileRow = TeldeRen.Public._File.Detail(Current.Querys.GetInt("FileId"));
        CTable Items = TeldeRen.Public._File.GetAttributes(FileRow.GetInt("FileId"));
        for (int i = 0; i < Items.Count; i++) Values[Items[i].GetString("AttributeId")] = Items[i].GetString("AttributeValue");
        Common.BindRepeater(Items, FileAttributes);
        Common.BindRepeater(TeldeRen.Manage.Attribute.Attributes(false), Attributes);
    }
</script>
<!-- #include file="../Template/Extand.inc" -->
<% Global.Meta("Main/Template/Meta.html", FileRow.GetString("Name")); Global.Head("Main/Template/Head.html", "Broswer"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<% if (FileRow.GetInt("FileId") > 0) { %>
<p id="path"><%= TeldeRen.Public._File.ParentPath(FileRow.GetInt("StorageId"), FileRow.GetInt("ParentId"), "<a href=\"Default.aspx?StorageId={0}&amp;FolderId={1}\">{2}</a>", " &gt; <a href=\"Default.aspx?StorageId={0}&amp;FolderId={1}\">{2}</a>") %></p>
<h2><%= HttpUtility.HtmlEncode(FileRow.GetString("Name")) %></h2>
<div id="preview"><%= TeldeRen.Public._File.PreviewUrl(FileRow) %></div>
<p><a href="Download.ashx?FileId=<%= FileRow.GetInt("FileId") %>">下载</a> <%= Base.ToSize(FileRow.GetLong("Length")) %>，浏览 <span id="visits"><%= FileRow.GetInt("RCount") %></span> 次，下载 <%= FileRow.GetInt("DCount") %> 次，
上传者 <%= HttpUtility.HtmlEncode(FileRow.GetString("OwnerName")) %>，<%= FileRow["First"] %></p>
<p><%= Base.ToHTML(FileRow.GetString("Remark")) %></p>
<p id="tags">标签：<%= HttpUtility.HtmlEncode(TeldeRen.Public._File.Tags(FileRow.GetInt("FileId"))) %></p>
<table id="attributes">
<asp:Repeater ID="FileAttributes" runat="server"><ItemTemplate><tr><th><%# HttpUtility.HtmlEncode(Eval("AttributeName")) %></th><td><%# HttpUtility.HtmlEncode(Eval("AttributeValue")) %></td></tr></ItemTemplate></asp:Repeater>
</table>
<h3>编辑文件</h3>
<form method="post" action="File.aspx?FileId=<%= FileRow.GetInt("FileId") %>">
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <p><label>文件名 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(FileRow.GetString("Name")) %>" /></label></p>
    <p><label>标签（逗号分隔） <input type="text" name="Tags" value="<%= HttpUtility.HtmlAttributeEncode(TeldeRen.Public._File.Tags(FileRow.GetInt("FileId"))) %>" /></label></p>
    <p><label>备注 <textarea name="Remark" rows="3" cols="48"><%= HttpUtility.HtmlEncode(FileRow.GetString("Remark")) %></textarea></label></p>
    <asp:Repeater ID="Attributes" runat="server"><ItemTemplate>
    <p><label for="Attribute_Item_<%# Eval("AttributeId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></label> <%# ExtandHtml(Eval("AttributeId"), Eval("Type"), Eval("Html")) %></p>
    </ItemTemplate></asp:Repeater>
    <p><input type="submit" value="保存" /></p>
</form>
<% } else { %>
<p class="error">文件不存在或已删除</p>
<% } %>
<% Global.Foot("Main/Template/Foot.html"); %>
