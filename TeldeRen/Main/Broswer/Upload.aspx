<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Common.APP_CANBROSWER) Common.NedTicket(true, "");
        CHash Forms = Current.Querys;
        if (Request.HttpMethod == "POST")
        {
            // The file's own name where no other is given: the upload takes its type from the name.
            if (Forms.IsNull("Name") && Request.Files["File"] != null) Forms["Name"] = System.IO.Path.GetFileName(Request.Files["File"].FileName);
            CResult.CurrentResult(TeldeRen.Public._File.Upload(Forms, "File"));
            Response.Redirect(Current.Virtual + "Main/Broswer/Default.aspx?StorageId=" + Forms.GetInt("StorageId") + "&FolderId=" + Forms.GetInt("ParentId"));
        }
        Common.BindRepeater(TeldeRen.Manage.Attribute.Attributes(false), Attributes);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "上传文件"); Global.Head("Main/Template/Head.html", "Broswer"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<p id="path"><%= TeldeRen.Public._File.ParentPath(Current.Querys.GetInt("StorageId"), Current.Querys.GetInt("ParentId"), "<a href=\"Default.aspx?StorageId={0}&amp;FolderId={1}\">{2}</a>", " &gt; <a href=\"Default.aspx?StorageId={0}&amp;FolderId={1}\">{2}</a>") %></p>
<form method="post" action="Upload.aspx" enctype="multipart/form-data">
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="StorageId" value="<%= Current.Querys.GetInt("StorageId") %>" />
    <input type="hidden" name="ParentId" value="<%= Current.Querys.GetInt("ParentId") %>" />
    <p><label>文件 <input type="file" name="File" /></label></p>
    <p><label>文件名（留空则用原文件名） <input type="text" name="Name" /></label></p>
    <p><label>标签（逗号分隔） <input type="text" name="Tags" /></label></p>
    <p><label>备注 <textarea name="Remark" rows="3" cols="48"></textarea></label></p>
    <asp:Repeater ID="Attributes" runat="server"><ItemTemplate>
    <p><label for="Attribute_Item_<%# Eval("AttributeId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></label> <%# Base.ToString(Eval("Html")).Replace("{0}", Base.ToString(Eval("AttributeId"))) %></p>
    </ItemTemplate></asp:Repeater>
    <p><input type="submit" value="上传" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
