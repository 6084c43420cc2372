<%@ Page Language="C#" %>
<%@ Import Namespace="Chukeh" %>
<%@ Import Namespace="Chukeh.Data" %>
<%@ Import Namespace="TeldeRen" %>
<script runat="server">
    protected const string THREADSESSION = "TeldeRen_THREAD";
    protected CThread Batch;
    protected string Back;
    protected bool Running;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!Common.APP_CANBROSWER) Common.NedTicket(true, "");
        if (Request.HttpMethod == "POST")
        {
            Action<CThread> Method = null;
            switch (Current.Querys.GetString("Action"))
            {
                case "Delete": Method = TeldeRen.Public.Thread.ThreadDelete; break;
                case "MoveTo": Method = TeldeRen.Public.Thread.ThreadMoveTo; break;
                case "CopyTo": Method = TeldeRen.Public.Thread.ThreadCopyTo; break;
                case "Rotate": Method = TeldeRen.Public.Thread.ThreadRotate; break;
            }
            if (Method != null)
            {
                CHash ContextHash = new CHash();
                ContextHash.Add("_Physical", Current.PhysicalPath);
                Context.Items["__ContextHash"] = ContextHash;
                Context.Items["__Accredit_Image"] = Common.APP_ACCREDIT.Image;
                CThread Started = new CThread(Method);
                Current.Session(THREADSESSION, Started);
                Started.Start();
            }
            Response.Redirect(Request.RawUrl);
        }
        Batch = Current.Session(THREADSESSION) as CThread;
        Back = "Default.aspx?StorageId=" + Current.Querys.GetInt("FromStorageId") + "&FolderId=" + Current.Querys.GetInt("FromFolderId");
        // Whether it runs is read before its steps, so that an ended batch shows every step.
        Running = Batch != null && Batch.IsAlive;
        if (Running) Response.AddHeader("Refresh", "1");
        if (Batch != null) Common.BindRepeater(Steps(), Messages);
    }

    /// <summary>The status list of the batch, each CResult's Message a row.</summary>
    protected CTable Steps()
    {
        CTable Table = new CTable();
        ArrayList List = Batch.Argument as ArrayList;
        if (List != null)
        {
            foreach (CResult Step in List.ToArray())
            {
                CHash Row = new CHash();
                Row.Add("Result", Step.Result);
                Row.Add("Message", Step.Message);
                Table.Add(Row);
            }
        }
        return Table;
    }
</script>
<% Global.Meta("Main/Template/Meta.html", "批量操作"); Global.Head("Main/Template/Head.html", "Broswer"); Global.Result("<p class=\"ok\">{0}</p>", "<p class=\"error\">{0}</p>"); %>
<h2>批量操作<%= Batch == null ? "" : Running ? "（进行中）" : "（已结束）" %></h2>
<ul id="steps">
<asp:Repeater ID="Messages" runat="server"><ItemTemplate><li class="<%# Base.ToInt(Eval("Result")) == 0 ? "ok" : "error" %>"><%# Eval("Message") %></li></ItemTemplate></asp:Repeater>
</ul>
<p><a href="<%= Back %>">返回文件夹</a></p>
<% Global.Foot("Main/Template/Foot.html"); %>
