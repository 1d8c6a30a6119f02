<%-- Stand-in for the product's sign-in and segment choice, which are missing: pick a user and a company
     segment from the database, give the financial year, and it sets the session keys the pages read. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="System.Data.SqlClient" %>
<%@ Import Namespace="System.Configuration" %>
<script runat="server">
    static DataTable Query(string sql, params SqlParameter[] args)
    {
        var dt = new DataTable();
        using (var da = new SqlDataAdapter(sql, ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            da.SelectCommand.Parameters.AddRange(args);
            da.Fill(dt);
        }
        return dt;
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (IsPostBack) return;
        ddlUser.DataSource = Query("select user_id, user_name from tbl_master_user order by user_id");
        ddlUser.DataBind();
        ddlSegment.DataSource = Query("select exch_internalId as id, cmp_Name + ' - ' + exch_membershipType as name from tbl_master_companyExchange join tbl_master_company on cmp_internalid = exch_compId order by exch_internalId");
        ddlSegment.DataBind();
    }

    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        DataRow user = Query("select user_id, user_branchId, user_EntryProfileType from tbl_master_user where user_id = @id",
            new SqlParameter("@id", int.Parse(ddlUser.SelectedValue))).Rows[0];
        DataRow seg = Query("select exch_internalId, exch_compId, seg_id from tbl_master_companyExchange join tbl_master_segment on seg_name = exch_membershipType where exch_internalId = @id",
            new SqlParameter("@id", int.Parse(ddlSegment.SelectedValue))).Rows[0];
        DataRow currency = Query("select top 1 Currency_InfluxID, Currency_Name, Currency_Symbol from Master_Currency order by Currency_InfluxID").Rows[0];
        var branches = new List<string>();
        foreach (DataRow b in Query("select branch_id from tbl_master_branch where branch_id = @b or branch_parentId = @b order by branch_id",
            new SqlParameter("@b", user["user_branchId"])).Rows)
            branches.Add(b[0].ToString());

        Session["userid"] = user["user_id"].ToString();
        Session["EntryProfileType"] = user["user_EntryProfileType"].ToString();
        Session["LastCompany"] = seg["exch_compId"].ToString();
        Session["usersegid"] = seg["exch_internalId"].ToString();
        Session["ExchangeSegmentID"] = seg["exch_internalId"].ToString();
        Session["userlastsegment"] = seg["seg_id"].ToString();
        Session["LastFinYear"] = txtFinYear.Text.Trim();
        Session["ActiveCurrency"] = Session["TradeCurrency"] = currency[0] + "~" + currency[1] + "~" + currency[2];
        Session["userbranchHierarchy"] = string.Join(",", branches.ToArray());
        pnlLinks.Visible = true;
    }
</script>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        User <asp:DropDownList ID="ddlUser" runat="server" DataTextField="user_name" DataValueField="user_id" />
        Company segment <asp:DropDownList ID="ddlSegment" runat="server" DataTextField="name" DataValueField="id" />
        Financial year <asp:TextBox ID="txtFinYear" runat="server" Text="2026-2027" />
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" />
    </form>
    <asp:PlaceHolder ID="pnlLinks" runat="server" Visible="false">
        <p id="signedIn">Signed in.</p>
        <ul>
            <li><a href="management/frm_WelcomeLetter.aspx">Welcome letter</a></li>
            <li><form action="management/CdslClient_general.aspx">CDSL client BOID <input name="id" /> <input type="submit" value="Open" /></form></li>
            <li><a href="management/frm_UnreconciledDematTransactions_Show.aspx">Unreconciled demat transactions</a></li>
            <li><a href="management/frm_IssueSlipBooks.aspx?type=CDSL">Issue slip books (CDSL)</a></li>
            <li><a href="management/frm_IssueSlipBooks.aspx?type=NSDL">Issue slip books (NSDL)</a></li>
            <li><a href="management/frm_IssueSlipBooks1.aspx">Issue slip books (CDSL, by DP id)</a></li>
            <li><a href="management/frm_CancelSlip.aspx">Cancel slips</a></li>
            <li><a href="management/batch_cancel_nsecm.aspx">Demat batches</a></li>
            <li><a href="management/frm_ArbitrageRates_Int.aspx?id=Add">Add an arbitrage rate</a></li>
            <li><a href="management/InterAccountTransfer.aspx">Inter-account transfer</a></li>
            <li><a href="management/PledgeTransactions.aspx">Pledge transactions</a></li>
            <li><a href="management/Tradesiframe.aspx">Import a trade file</a></li>
        </ul>
    </asp:PlaceHolder>
</body>
</html>
