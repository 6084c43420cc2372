<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected CHash Reading = new CHash();
    protected string Sending = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        Common.NedTicket(true, "");
        if (Request.HttpMethod == "POST")
        {
            switch (Current.Querys.GetString("Action"))
            {
                case "Post": CResult.CurrentResult(TeldeRen.Personal.Message.Post(Current.Querys)); break;
                case "Delete": CResult.CurrentResult(TeldeRen.Personal.Message.Delete(Current.Querys)); break;
                // The items ticked on Main/Broswer/Default.aspx, carried on by the send form.
                case "Send": Sending = Current.Querys.GetString("Resources"); break;
            }
            if (Sending == string.Empty) Response.Redirect(Current.Virtual + "Main/Personal/Message.aspx");
        }
        int UserId = Common.GetTicket(true).GetInt("UserId");
        if (Current.Querys.GetInt("MessageId") > 0)
        {
            Reading = TeldeRen.Personal.Message.Read(Current.Querys.GetInt("MessageId"));
            BindResources(Reading.GetString("Resources"), Resources);
        }
        if (Sending != string.Empty) BindResources(Sending, Attached);
        Common.BindRepeater(TeldeRen.Personal.Message.Messages(UserId, Common.CurrentPageId), Messages);
        string Querys;
        Common.BindRepeater(TeldeRen.Manage.User.Users("", -1, 0, 0, 0, "Username Asc", 1, 1000, out Querys), Users);
        Common.BindRepeater(TeldeRen.Manage.Grade.GradeSelect(0), Grades);
    }

    /// <summary>Binds the resources of "Id_Type" items, as the resource pages tick them, to the list.</summary>
    protected void BindResources(string Items, Repeater List)
    {
        string Ids = string.Empty, Types = string.Empty;
        foreach (string Item in Base.GetStrings(Items))
        {
            string[] Pair = Item.Split('_');
            Ids += (Ids == string.Empty ? "" : "|") + Pair[0];
            Types += (Types == string.Empty ? "" : "|") + (Pair.Length > 1 ? Pair[1] : "");
        }
        Common.BindRepeater(TeldeRen.Public.Resource.Resources(Ids, Types), List);
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "消息"); Global.Head("Main/Template/Head.html", "Personal"); Guide.Personal("Main/Template/Personal.html", "Message"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<% if (Reading.GetInt("MessageId") > 0) { %>
<div id="reading">
    <h2><%= HttpUtility.HtmlEncode(Reading.GetString("Name")) %></h2>
    <p>来自 <%= HttpUtility.HtmlEncode(Reading.GetString("SendName")) %>，<%= Reading["First"] %></p>
    <p><%= Base.ToHTML(Reading.GetString("Remark")) %></p>
    <ul><asp:Repeater ID="Resources" runat="server"><ItemTemplate><li><%# Base.ToInt(Eval("ResourceType")) == 3 ? "<a href=\"../Broswer/File.aspx?FileId=" + Eval("ResourceId") + "\">" + HttpUtility.HtmlEncode(Eval("Name")) + "</a>" : HttpUtility.HtmlEncode(Eval("Name")) %></li></ItemTemplate></asp:Repeater></ul>
</div>
<% } %>
<h2>收到的消息</h2>
<table>
<tr><th>标题</th><th>发送者</th><th>时间</th><th>状态</th><th></th></tr>
<asp:Repeater ID="Messages" runat="server"><ItemTemplate>
<tr><td><a href="Message.aspx?MessageId=<%# Eval("MessageId") %>"><%# HttpUtility.HtmlEncode(Eval("Name")) %></a></td><td><%# HttpUtility.HtmlEncode(Eval("SendName")) %></td>
<td><%# Eval("First") %></td><td><%# Base.ToInt(Eval("State")) == 0 ? "未读" : "已读" %></td>
<td><form method="post" action="Message.aspx"><input type="hidden" name="Action" value="Delete" /><input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
<input type="hidden" name="MessageId" value="<%# Eval("MessageId") %>" /><input type="submit" value="删除" /></form></td></tr>
</ItemTemplate></asp:Repeater>
</table>
<p><a href="Message.aspx?PageId=<%= Math.Max(1, Common.CurrentPageId - 1) %>">上一页</a> <a href="Message.aspx?PageId=<%= Common.CurrentPageId + 1 %>">下一页</a></p>
<h2>发送消息</h2>
<form method="post" action="Message.aspx">
    <input type="hidden" name="Action" value="Post" />
    <input type="hidden" name="VerityId" value="<%= Current.VerityId() %>" />
    <input type="hidden" name="Resources" value="<%= HttpUtility.HtmlAttributeEncode(Sending) %>" />
    <p>接收者：
    <asp:Repeater ID="Users" runat="server"><ItemTemplate><label><input type="checkbox" name="RecvIds" value="<%# Eval("UserId") %>|0" /><%# HttpUtility.HtmlEncode(Eval("Nick")) %></label> </ItemTemplate></asp:Repeater>
    </p>
    <p>用户分组：
    <asp:Repeater ID="Grades" runat="server"><ItemTemplate><label><input type="checkbox" name="RecvIds" value="<%# Eval("GradeId") %>|1" /><%# HttpUtility.HtmlEncode(Eval("FullName")) %></label> </ItemTemplate></asp:Repeater>
    </p>
    <p><label>标题 <input type="text" name="Name" /></label></p>
    <p><label>内容 <textarea name="Remark" rows="5" cols="48"></textarea></label></p>
    <ul><asp:Repeater ID="Attached" runat="server"><ItemTemplate><li>附带：<%# HttpUtility.HtmlEncode(Eval("Name")) %></li></ItemTemplate></asp:Repeater></ul>
    <p><input type="submit" value="发送" /></p>
</form>
<% Global.Foot("Main/Template/Foot.html"); %>
