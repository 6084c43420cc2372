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
                case "Add": CResult.CurrentResult(TeldeRen.Manage.Attribute.Add(Current.Querys)); break;
                case "Edit": CResult.CurrentResult(TeldeRen.Manage.Attribute.Edit(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Manage.Attribute.Delete(Current.Querys)); break;
            }
            Response.Redirect(Current.Virtual + "Main/Manage/Attribute.aspx");
        }
        Editing = TeldeRen.Manage.Attribute.Detail(Current.Querys.GetInt("AttributeId"));
        Common.BindRepeater(TeldeRen.Manage.Attribute.Attributes(true), Items);
    }
</script>
<!-- #include file="../Template/Options.inc" -->
<% Global.Meta("Main/Template/Meta.html", "资源扩展属性"); Global.Head("Main/Template/Head.html", "System"); Guide.Manage("Main/Template/Manage.html", "Base"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<table>
<tr><th>名称</th><th>类型</th><th>必填</th><th>默认值</th><th>可选值</th><th></th></tr>
<asp:Repeater ID="Items" runat="server"><ItemTemplate>
<tr><td><%# HttpUtility.HtmlEncode(Eval("Name")) %></td><td><%# TeldeRen.Manage.Attribute.TypeName(Eval("Type")) %></td><td><%# Base.ToInt(Eval("Required")) == 1 ? "是" : "否" %></td>
<td><%# HttpUtility.HtmlEncode(Eval("Default")) %></td><td><%# HttpUtility.HtmlEncode(Eval("Values")) %></td>
<td><a href="Attribute.aspx?AttributeId=<%# Eval("AttributeId") %>">编辑</a>
<form method="post" action="Attribute.aspx" style="display:inline"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="AttributeId" value="<%# Eval("AttributeId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<h2><%= Editing.GetInt("AttributeId") > 0 ? "编辑" : "添加" %>资源扩展属性</h2>
<form method="post" action="Attribute.aspx">
    <input type="hidden" name="Action" value="<%= Editing.GetInt("AttributeId") > 0 ? "Edit" : "Add" %>" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="AttributeId" value="<%= Editing.GetInt("AttributeId") %>" />
    <p><label>名称 <input type="text" name="Name" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Name")) %>" /></label></p>
    <p><label>类型 <select name="Type"><%= Options(1, 8, TeldeRen.Manage.Attribute.TypeName, Editing.GetInt("Type")) %></select></label></p>
    <p><label>必填 <select name="Required"><option value="0">否</option><option value="1"<%= Editing.GetInt("Required") == 1 ? " selected" : "" %>>是</option></select></label></p>
    <p><label>默认值 <input type="text" name="Default" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Default")) %>" /></label></p>
    <p><label>可选值（逗号分隔） <input type="text" name="Values" size="48" value="<%= HttpUtility.HtmlAttributeEncode(Editing.GetString("Values")) %>" /></label></p>
    <p><label>备注 <textarea name="Remark" rows="3" cols="48"><%= HttpUtility.HtmlEncode(Editing.GetString("Remark")) %></textarea></label></p>
    <p><input type="submit" value="保存" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
