/*
 * Lets a user move balances for a set of clients from one main account to a target account, with
 * an optional residual account and target currency. On first load the page sets default dates,
 * fills the account and currency lists and registers a client callback. RaiseCallbackEvent stores
 * the client, group or branch choices in session, and the Show button has fn_Client turn the
 * filter options into a quoted client ID list before BindGrid checks the inputs and runs
 * SelectInterAccountTransfer. BindGrid keeps the result DataSet in ViewState, so sorting and Save
 * both depend on Show having run first. Save turns the checked grid rows into XML for
 * CreateJVForInterAccountTransfer and then rebinds the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

public partial class management_InterAccountTransfer : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Built from the DBConnectionDefault app setting; serves the lookup queries and the dropdown
    /// binding below, while the two stored procedure calls open their own connections.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);

    /// <summary>
    /// Supplies the edit date format, the signed number formatting of the footer total and the
    /// DataTable-to-XML conversion used by Save.
    /// </summary>
    Converter oDbConverter = new Converter();

    // The selections live in the user's session: the callback sets them and a later postback reads them.
    private string Branch { get { return (string)Session["InterAccountTransfer_Branch"]; } set { Session["InterAccountTransfer_Branch"] = value; } }
    private string Clients { get { return (string)Session["InterAccountTransfer_Clients"]; } set { Session["InterAccountTransfer_Clients"] = value; } }
    private string Group { get { return (string)Session["InterAccountTransfer_Group"]; } set { Session["InterAccountTransfer_Group"] = value; } }
    /// <summary>
    /// Set only by btnSave_Click from ExecuteNonQuery and read right after it; it is not kept
    /// between requests.
    /// </summary>
    int NoofRowsAffect;
    protected void Page_Load(object sender, EventArgs e)
    {

        // Runs on the first GET only, so the defaults below do not overwrite what the user has
        // entered on postbacks. Clients and Branch are cleared so choices from an earlier visit in
        // the same session do not reach fn_Client.
        if (!IsPostBack)
        {
            Clients = null;
            Branch = null;
            Page.ClientScript.RegisterStartupScript(this.GetType(), "JS", "<script language='JavaScript'>Page_Load();</script>");
            dtDate.EditFormatString = oDbConverter.GetDateFormat("Date");
            dtTransferDate.EditFormatString = oDbConverter.GetDateFormat("Date");
            // LastFinYear must contain a '-', and the part after the first one is taken as a year.
            // The string built on the next line is month/day/year, giving 31 March of that year as
            // the default balance date.
            string[] lastFinYear = Session["LastFinYear"].ToString().Split('-');
            dtDate.Value = Convert.ToDateTime("03/31/" + lastFinYear[1].ToString());
            dtTransferDate.Value = oDBEngine.GetDate();
            BindAccounts();
            // ActiveCurrency is a '~'-separated session value whose first part is the currency ID.
            // That ID is compared with cmbTargetCurrency throughout, and the hidden field gives
            // the same value to client script.
            hdnTargetCurrency.Value = Session["ActiveCurrency"].ToString().Split('~')[0];
            string ActiveCurrencyName = "";
            ActiveCurrencyName = Session["ActiveCurrency"].ToString().Split('~')[0];
            string[,] objCurrencyData = oDBEngine.GetFieldValue(" Master_Currency ", " Currency_InfluxID as ID , Currency_Name + ' ( ' +  Currency_Symbol + ' ) ' as Name ", null, 2, " Currency_InfluxID asc ");
            // The currency list is filled only when the first cell of the GetFieldValue result is
            // not "n".
            if (objCurrencyData[0, 0] != "n")
            {
                oDBEngine.AddDataToDropDownList(objCurrencyData, cmbTargetCurrency);
            }
            // Preselects the active currency, so by default the source and target currencies match
            // and BindGrid's same-currency checks apply.
            cmbTargetCurrency.SelectedValue = ActiveCurrencyName;
            cmbSourceAc.Focus();
        }

        #region icallback


        // Registered on every request, postbacks included, so the rendered page always has
        // CallServer. CallServer(arg, context) sends arg to RaiseCallbackEvent, and the string
        // from GetCallbackResult is passed to the client function ReceiveServerData.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
        #endregion
    }
    #region CallBack Fn


    /// <summary>
    /// ASP.NET calls RaiseCallbackEvent before this method within the same callback request, so
    /// data holds that call's reply.
    /// </summary>
    public string GetCallbackResult()
    {
        return data;
    }
    /// <summary>
    /// Lives only for one request, and is null if RaiseCallbackEvent got a kind it does not handle.
    /// </summary>
    private string data;
    /// <summary>
    /// The argument is "Kind~item,item,..." and each item is "id;name". Client items are
    /// "id-suffix;name", and only the part before the first '-' is kept. Example:
    /// "Branch~12;North,15;South" stores "12,15" and replies "Branch~12,15"; "Clients~CL1-x;Alpha"
    /// stores "'CL1'" and replies "Clients~'CL1';Alpha". A missing '~' or ';' throws
    /// IndexOutOfRangeException.
    /// </summary>
    public void RaiseCallbackEvent(string eventArgument)
    {
        string[] kindAndItems = eventArgument.Split('~');

        string ids = "";
        string Allvalues = "";
        // Clients and Branch are both cleared on every callback, including Group ones, so only the
        // latest kind of choice stays in effect.
        Clients = null;
        Branch = null;
        string[] items = kindAndItems[1].Split(',');
        for (int p = 0; p < items.Length; p++)
        {


            // Group and branch IDs are kept unquoted because SafeIdList later filters them as
            // numbers. Client IDs become SQL string literals, with single quotes doubled before
            // the quotes are added.
            if (kindAndItems[0] != "Clients")
            {

                string[] idAndName = items[p].Split(';');
                if (ids == "")
                {
                    ids = idAndName[0];
                    Allvalues = idAndName[0] + ";" + idAndName[1];
                }
                else
                {
                    ids = ids + "," + idAndName[0];
                    Allvalues = Allvalues + "," + idAndName[0] + ";" + idAndName[1];

                }
            }
            else
            {
                string[] allvalue = items[p].Split(';');
                string[] selvalue = allvalue[0].Split('-');
                string clientId = selvalue[0].Replace("'", "''");
                if (ids == "")
                {
                    ids = "'" + clientId + "'";
                    Allvalues = "'" + clientId + "';" + allvalue[1];
                }
                else
                {
                    ids = ids + ",'" + clientId + "'";
                    Allvalues = Allvalues + ",'" + clientId + "';" + allvalue[1];
                }
            }


            // Runs inside the loop, so session and data are overwritten on each pass with the list
            // built so far; the values left after the last item are the full list.
            if (kindAndItems[0] == "Clients")
            {
                Clients = ids;
                data = "Clients~" + Allvalues;
            }
            else if (kindAndItems[0] == "Group")
            {
                Group = ids;
                data = "Group~" + ids;
            }
            else if (kindAndItems[0] == "Branch")
            {
                Branch = ids;
                data = "Branch~" + ids;
            }


        }
    }
    #endregion
    /// <summary>
    /// Splits on commas, trims each part and keeps only parts that parse as a long, written back in
    /// plain number form. Example: "12, 015,x" gives "12,15". Null gives null, and a list where
    /// nothing parses gives an empty string.
    /// </summary>
    private static string SafeIdList(string ids)
    {
        if (ids == null)
        {
            return null;
        }
        List<string> parts = new List<string>();
        foreach (string id in ids.Split(','))
        {
            long number;
            if (long.TryParse(id.Trim(), out number))
            {
                parts.Add(number.ToString());
            }
        }
        return string.Join(",", parts.ToArray());
    }
    /// <summary>
    /// Fills the group type list only when the group mode (value "1") is selected in ddlGroup.
    /// </summary>
    protected void btnhide_Click(object sender, EventArgs e)
    {
        if (ddlGroup.SelectedItem.Value.ToString() == "1")
        {
            BindGroup();
        }

    }
    /// <summary>
    /// Lists the distinct gpm_Type values and puts a "Select GroupType" entry with value "0" at
    /// index 0 in both branches. fn_Client reads "0" as no type chosen.
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable dt_group = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (dt_group.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = dt_group;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            dt_group.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
        }

    }
    /// <summary>
    /// fn_Client must run first because BindGrid passes the Clients list it builds to the stored
    /// procedure.
    /// </summary>
    protected void btnShow_Click(object sender, EventArgs e)
    {
        fn_Client();
        BindGrid();
    }
    /// <summary>
    /// Turns the filter options into Clients, a list such as "'CL1','CL2'" of contact internal IDs
    /// that start with CL. "All clients" and the POA option use the same four paths, but POA adds a
    /// condition requiring a contactdpdetails row with dpd_POA=1. The paths are: all groups of the
    /// chosen type, the groups picked by callback, the user's branch hierarchy, or the branches
    /// picked by callback. If neither option is checked, Clients keeps the list the callback set
    /// for individually picked clients. A query with no rows leaves Clients null.
    /// </summary>
    private void fn_Client()
    {
        if (rdbClientALL.Checked == true)
        {
            if (ddlGroup.SelectedItem.Value.ToString() == "1")
            {
                if (rdddlgrouptypeAll.Checked == true)
                {
                    // With the "0" placeholder still selected, Clients is left as it was and no
                    // query runs.
                    if (ddlgrouptype.SelectedItem.Value.ToString() != "0")
                    {
                        Clients = null;
                        DataTable CL = new DataTable();
                        // Matches on the group type's display text, with single quotes doubled
                        // inside the literal.
                        CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in(select grp_contactid from tbl_trans_group where  grp_groupmaster in(select gpm_id from tbl_master_groupmaster where gpm_type='" + ddlgrouptype.SelectedItem.Text.ToString().Replace("'", "''") + "'))");
                        if (CL.Rows.Count > 0)
                        {
                            // Each ID is wrapped in single quotes and joined with commas, so the
                            // list can be used in an SQL in(...) clause.
                            for (int j = 0; j < CL.Rows.Count; j++)
                            {
                                if (Clients == null)
                                {
                                    Clients = "'" + CL.Rows[j][0].ToString() + "'";
                                }
                                else
                                {
                                    Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                                }
                            }
                        }
                    }
                }
                else
                {
                    Clients = null;
                    DataTable CL = new DataTable();
                    // Group holds the gpm_id values from the callback; SafeIdList reduces them to
                    // numbers before they go into the in(...).
                    CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in(select grp_contactid from tbl_trans_group where grp_groupmaster in(" + SafeIdList(Group) + "))");
                    if (CL.Rows.Count > 0)
                    {
                        for (int j = 0; j < CL.Rows.Count; j++)
                        {
                            if (Clients == null)
                            {
                                Clients = "'" + CL.Rows[j][0].ToString() + "'";
                            }
                            else
                            {
                                Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                            }
                        }
                    }
                }
            }
            else if (rdbranchAll.Checked == true)
            {
                Clients = null;
                DataTable CL = new DataTable();
                // userbranchHierarchy is placed in the in(...) as it is, so it must already be a
                // comma-separated branch list.
                CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%'  and cnt_branchid in(" + Session["userbranchHierarchy"].ToString() + ")");
                if (CL.Rows.Count > 0)
                {
                    for (int j = 0; j < CL.Rows.Count; j++)
                    {
                        if (Clients == null)
                        {
                            Clients = "'" + CL.Rows[j][0].ToString() + "'";
                        }
                        else
                        {
                            Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                        }
                    }
                }
            }
            else
            {
                Clients = null;
                DataTable CL = new DataTable();
                // Branch holds branch IDs from the callback, reduced to numbers by SafeIdList.
                CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_branchid in(" + SafeIdList(Branch) + ")");
                if (CL.Rows.Count > 0)
                {
                    for (int j = 0; j < CL.Rows.Count; j++)
                    {
                        if (Clients == null)
                        {
                            Clients = "'" + CL.Rows[j][0].ToString() + "'";
                        }
                        else
                        {
                            Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                        }
                    }
                }
            }
        }
        else if (radPOAClient.Checked == true)
        {
            if (ddlGroup.SelectedItem.Value.ToString() == "1")
            {
                if (rdddlgrouptypeAll.Checked == true)
                {
                    if (ddlgrouptype.SelectedItem.Value.ToString() != "0")
                    {
                        Clients = null;
                        DataTable CL = new DataTable();
                        CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in (select dpd_cntID from tbl_master_contactdpdetails where dpd_POA=1) and cnt_internalid in(select grp_contactid from tbl_trans_group where  grp_groupmaster in(select gpm_id from tbl_master_groupmaster where gpm_type='" + ddlgrouptype.SelectedItem.Text.ToString().Replace("'", "''") + "'))");
                        if (CL.Rows.Count > 0)
                        {
                            for (int j = 0; j < CL.Rows.Count; j++)
                            {
                                if (Clients == null)
                                {
                                    Clients = "'" + CL.Rows[j][0].ToString() + "'";
                                }
                                else
                                {
                                    Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                                }
                            }
                        }
                    }
                }
                else
                {
                    Clients = null;
                    DataTable CL = new DataTable();
                    CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in (select dpd_cntID from tbl_master_contactdpdetails where dpd_POA=1) and cnt_internalid in(select grp_contactid from tbl_trans_group where grp_groupmaster in(" + SafeIdList(Group) + "))");
                    if (CL.Rows.Count > 0)
                    {
                        for (int j = 0; j < CL.Rows.Count; j++)
                        {
                            if (Clients == null)
                            {
                                Clients = "'" + CL.Rows[j][0].ToString() + "'";
                            }
                            else
                            {
                                Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                            }
                        }
                    }
                }
            }
            else if (rdbranchAll.Checked == true)
            {
                Clients = null;
                DataTable CL = new DataTable();
                CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%'  and cnt_internalid in (select dpd_cntID from tbl_master_contactdpdetails where dpd_POA=1) and cnt_branchid in(" + Session["userbranchHierarchy"].ToString() + ")");
                if (CL.Rows.Count > 0)
                {
                    for (int j = 0; j < CL.Rows.Count; j++)
                    {
                        if (Clients == null)
                        {
                            Clients = "'" + CL.Rows[j][0].ToString() + "'";
                        }
                        else
                        {
                            Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                        }
                    }
                }
            }
            else
            {
                Clients = null;
                DataTable CL = new DataTable();
                CL = oDBEngine.GetDataTable("tbl_master_contact", "cnt_internalID", " cnt_internalId like 'CL%' and cnt_internalid in (select dpd_cntID from tbl_master_contactdpdetails where dpd_POA=1) and cnt_branchid in(" + SafeIdList(Branch) + ")");
                if (CL.Rows.Count > 0)
                {
                    for (int j = 0; j < CL.Rows.Count; j++)
                    {
                        if (Clients == null)
                        {
                            Clients = "'" + CL.Rows[j][0].ToString() + "'";
                        }
                        else
                        {
                            Clients = Clients + ",'" + CL.Rows[j][0].ToString() + "'";
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Checks the inputs in a fixed order and shows the first failure through AfterShow with a code
    /// letter, then runs the procedure. txtSourceAmount holds the share, in whole percent, that
    /// goes to the target account.
    /// </summary>
    private void BindGrid()
    {
        int Portion = 0;
        // Text containing a '.' is rejected before Convert.ToInt32, so a fractional entry gets the
        // 'd' message instead of a format exception.
        if (txtSourceAmount.Text.Contains("."))
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('d')", true);
            txtSourceAmount.Focus();
            return;
        }
        if (txtSourceAmount.Text != "")
        {
            Portion = Convert.ToInt32(txtSourceAmount.Text);
        }
        // An empty box counts as 0, and the allowed range is 0 to 100 inclusive.
        if (Portion > 100 || Portion < 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('c')", true);
            txtSourceAmount.Focus();
            return;
        }
        // "O" is the "--Select--" entry of the residual list. Example: Portion 60 leaves 40
        // percent for the residual account, so with no residual chosen and the target currency
        // equal to the active currency the request stops here.
        if (cmbResidualTargetAc.SelectedItem.Value.ToString() == "O" && Portion < 100)
        {
            if (cmbTargetCurrency.SelectedItem.Value.ToString() == Session["ActiveCurrency"].ToString().Split('~')[0])
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('f')", true);
                return;
            }
        }
        // Target and residual may be the same account only when Portion is exactly 100, so that
        // nothing goes to the residual.
        if (cmbTargetAc.SelectedItem.Value.ToString() == cmbResidualTargetAc.SelectedItem.Value.ToString() && Portion != 100)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('e')", true);
            cmbResidualTargetAc.Focus();
            return;
        }
        // Source and target may be the same account only when the target currency differs from the
        // active currency.
        if (cmbSourceAc.SelectedItem.Value.ToString() == cmbTargetAc.SelectedItem.Value.ToString())
        {
            if (cmbTargetCurrency.SelectedItem.Value.ToString() == Session["ActiveCurrency"].ToString().Split('~')[0])
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('g')", true);
                return;
            }
        }

        // An empty start amount becomes 0. It is passed with the debit/credit choice, "D" or "C",
        // to the procedure.
        decimal amount = 0;
        if (txtStartAmount.Text == "")
        {
            amount = 0;
        }
        else
        {
            amount = Convert.ToDecimal(txtStartAmount.Text.ToString());
        }
        string DrCr = null;
        if (radDebit.Checked == true)
        {
            DrCr = "D";
        }
        else
        {
            DrCr = "C";
        }
        DataSet DS = new DataSet();
        string strconn = ConfigurationSettings.AppSettings["DBConnectionDefault"];
        // The connection is not opened here; SqlDataAdapter.Fill opens a closed connection itself
        // and closes it again when done.
        System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(strconn);
        SqlCommand cmd = new SqlCommand("SelectInterAccountTransfer", conn);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("@SAccount", cmbSourceAc.SelectedItem.Value);
        cmd.Parameters.AddWithValue("@Date", dtDate.Value);
        cmd.Parameters.AddWithValue("@Segment", Convert.ToInt32(Session["usersegid"].ToString()));
        cmd.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString());
        cmd.Parameters.AddWithValue("@Client", Clients);
        cmd.Parameters.AddWithValue("@FinYear", Session["LastFinYear"].ToString());
        cmd.Parameters.AddWithValue("@Amount", amount);
        cmd.Parameters.AddWithValue("@DrCr", DrCr);
        cmd.Parameters.AddWithValue("@ActiveCurrency", Session["ActiveCurrency"].ToString().Split('~')[0]);
        cmd.Parameters.AddWithValue("@TradeCurrency", Session["TradeCurrency"].ToString().Split('~')[0]);
        cmd.Parameters.AddWithValue("@TargetCurrency", cmbTargetCurrency.SelectedItem.Value.ToString());
        cmd.Parameters.AddWithValue("@Portion", Portion);
        cmd.Parameters.AddWithValue("@Residualaccount", cmbResidualTargetAc.SelectedItem.Value.ToString());
        cmd.Parameters.AddWithValue("@TAccount", cmbTargetAc.SelectedItem.Value.ToString());
        // A timeout of 0 lets the command run without a time limit.
        cmd.CommandTimeout = 0;
        SqlDataAdapter da = new SqlDataAdapter();
        da.SelectCommand = cmd;
        // The procedure must return at least two tables: the grid rows in Tables[0], and in
        // Tables[1] a single value used as the footer total.
        da.Fill(DS);
        // Kept in ViewState so that sorting can rebind from it without running the procedure
        // again.
        ViewState["DS"] = DS;
        grdDematProcessing.DataSource = DS.Tables[0];
        grdDematProcessing.DataBind();

        // The footer is filled only when there are rows, with the total from Tables[1] formatted
        // with its sign.
        if (DS.Tables[0].Rows.Count > 0)
        {
            grdDematProcessing.FooterRow.Cells[1].Text = "Total";
            grdDematProcessing.FooterRow.Cells[2].Text = oDbConverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(DS.Tables[1].Rows[0][0].ToString()));
            grdDematProcessing.FooterRow.Cells[2].HorizontalAlign = HorizontalAlign.Right;
            grdDematProcessing.FooterRow.Cells[4].HorizontalAlign = HorizontalAlign.Right;
            grdDematProcessing.FooterRow.Cells[2].ForeColor = System.Drawing.Color.White;
            grdDematProcessing.FooterRow.Cells[1].ForeColor = System.Drawing.Color.White;
            grdDematProcessing.FooterRow.Cells[4].ForeColor = System.Drawing.Color.White;
            grdDematProcessing.FooterRow.Cells[2].Font.Bold = true;
            grdDematProcessing.FooterRow.Cells[1].Font.Bold = true;
            grdDematProcessing.FooterRow.Cells[4].Font.Bold = true;
            grdDematProcessing.FooterRow.Cells[2].Wrap = false;
            grdDematProcessing.FooterRow.Cells[4].Wrap = false;

        }
        if (DS.Tables[0].Rows.Count > 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('a');", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JS", "AfterShow('b')", true);
        }
    }
    /// <summary>
    /// For each data row, leaving txtStock calls the client function DeliverableValue with the
    /// box's client ID and that row's lblCredit text. The header checkbox calls SelectAll with its
    /// own client ID.
    /// </summary>
    protected void grdDematProcessing_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        GridViewRow gvr = e.Row;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            TextBox txtStock = (TextBox)gvr.FindControl("txtStock");
            Label lblCredit = (Label)gvr.FindControl("lblCredit");
            txtStock.Attributes.Add("onBlur", "javascript:DeliverableValue(" + txtStock.ClientID + ",'" + lblCredit.Text + "')");
        }
        if (e.Row.RowType == DataControlRowType.Header)
        {
            CheckBox chkSelectAll = (CheckBox)e.Row.FindControl("cbSelectAll");
            chkSelectAll.Attributes.Add("onclick", "javascript:SelectAll('" + chkSelectAll.ClientID + "')");
        }
    }
    /// <summary>
    /// Builds one row per checked grid row in a 16-column table; the dr[0] to dr[15] indexes below
    /// follow the order in which the columns are added. The table is sent as XML to
    /// CreateJVForInterAccountTransfer with the transfer date, and the grid is then rebuilt.
    /// </summary>
    protected void btnSave_Click(object sender, EventArgs e)
    {
        string type = null;
        DataTable UintData = new DataTable();
        UintData.Columns.Add(new DataColumn("CustomerID", typeof(string)));
        UintData.Columns.Add(new DataColumn("FinYear", typeof(string)));
        UintData.Columns.Add(new DataColumn("CompanyID", typeof(string)));
        UintData.Columns.Add(new DataColumn("SegmentID", typeof(string)));
        UintData.Columns.Add(new DataColumn("BranchID", typeof(string)));
        UintData.Columns.Add(new DataColumn("MainAccID", typeof(string)));
        UintData.Columns.Add(new DataColumn("Debit", typeof(string)));
        UintData.Columns.Add(new DataColumn("DammyMainAccID", typeof(string)));
        UintData.Columns.Add(new DataColumn("MNarration", typeof(string)));
        UintData.Columns.Add(new DataColumn("Credit", typeof(string)));
        UintData.Columns.Add(new DataColumn("ActiveCurrency", typeof(string)));
        UintData.Columns.Add(new DataColumn("TargetCurrency", typeof(string)));
        UintData.Columns.Add(new DataColumn("TBalance", typeof(string)));
        UintData.Columns.Add(new DataColumn("RBalance", typeof(string)));
        UintData.Columns.Add(new DataColumn("RAccount", typeof(string)));
        UintData.Columns.Add(new DataColumn("TNarr", typeof(string)));
        foreach (GridViewRow gvr in grdDematProcessing.Rows)
        {

            Label lblSubAccID = (Label)gvr.FindControl("lblSubAccID");
            Label lblBranchID = (Label)gvr.FindControl("lblBranchID");
            TextBox txtStock = (TextBox)gvr.FindControl("txtStock");
            Label lblDRCR = (Label)gvr.FindControl("lblDRCR");
            CheckBox ChkDelivery = (CheckBox)gvr.FindControl("ChkDelivery");
            Label lbltBalance = (Label)gvr.FindControl("lbltBalance");
            Label lblrAccount = (Label)gvr.FindControl("lblrAccount");
            Label lblrBalance = (Label)gvr.FindControl("lblrBalance");
            Label lbltnarr = (Label)gvr.FindControl("lbltnarr");
            if (ChkDelivery.Checked == true)
            {

                DataRow dr = UintData.NewRow();
                dr[0] = lblSubAccID.Text;
                dr[1] = Session["LastFinYear"].ToString();
                dr[2] = Session["LastCompany"].ToString();
                dr[3] = Session["usersegid"].ToString();
                dr[4] = lblBranchID.Text;
                dr[5] = cmbSourceAc.SelectedItem.Value;
                // A "ForCredit" row puts the entered amount in Debit (index 6) and "0" in Credit
                // (index 9); any other row does the reverse. An empty box is sent as "0".
                if (lblDRCR.Text == "ForCredit")
                {
                    if (txtStock.Text != "")
                    {
                        dr[6] = txtStock.Text;
                    }
                    else
                    {
                        dr[6] = "0";
                    }
                    dr[9] = "0";
                }
                else
                {
                    if (txtStock.Text != "")
                    {
                        dr[9] = txtStock.Text;
                    }
                    else
                    {
                        dr[9] = "0";
                    }
                    dr[6] = "0";
                }
                // "O" is the "Other Account" entry of the target list. For it, the account code
                // comes from txtTargetAc_hidden and the narration uses txtTargetAc. The type is
                // "Other" or "All", depending on the target, and stays null if no row is checked.
                if (cmbTargetAc.SelectedItem.Value == "O")
                {
                    dr[7] = txtTargetAc_hidden.Value;
                    dr[8] = "Inter Account Transfer from " + cmbSourceAc.SelectedItem.Text + " to " + txtTargetAc.Text;
                    type = "Other";
                }
                else
                {

                    dr[7] = cmbTargetAc.SelectedItem.Value;
                    dr[8] = "Inter Account Transfer from " + cmbSourceAc.SelectedItem.Text + " to " + cmbTargetAc.SelectedItem.Text;
                    type = "All";
                }
                dr[10] = Session["ActiveCurrency"].ToString().Split('~')[0];
                dr[11] = cmbTargetCurrency.SelectedItem.Value.ToString();
                dr[12] = lbltBalance.Text;
                dr[13] = lblrBalance.Text;
                dr[14] = lblrAccount.Text;
                dr[15] = lbltnarr.Text;
                UintData.Rows.Add(dr);
            }
        }
        string clients;
        // The XML string is what the procedure receives as @clientPayoutData.
        clients = oDbConverter.ConvertDataTableToXML(UintData);
      
        string strconn = ConfigurationManager.AppSettings["DBConnectionDefault"];
        SqlConnection conn = new SqlConnection(strconn);

        conn.Open();
        SqlCommand cmd;
        cmd = new SqlCommand("CreateJVForInterAccountTransfer", conn);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("@clientPayoutData", clients);
        cmd.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString());
        cmd.Parameters.AddWithValue("@TDate", dtTransferDate.Value);
        cmd.Parameters.AddWithValue("@segmentid", Session["usersegid"].ToString());
        cmd.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString());
        cmd.Parameters.AddWithValue("@Type", type);
        cmd.Parameters.AddWithValue("@ActiveCurrency", Session["ActiveCurrency"].ToString().Split('~')[0]);
        // The finally block closes the connection whether or not the procedure throws; any
        // exception still passes on to the caller.
        try
        {
            NoofRowsAffect = cmd.ExecuteNonQuery();
        }
        finally
        {
            conn.Close();
        }
        // The success alert is shown only when the reported count is positive.
        if (NoofRowsAffect > 0)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JJ", "alert('Transfer Successfully !!');", true);
        }
        // Runs the checks and the procedure again, so the grid shows balances after the transfer,
        // using the Clients list still held in session.
        BindGrid();
    }
    /// <summary>
    /// The direction is switched before sorting. Since the stored direction starts as Ascending,
    /// the first click on a column sorts it descending, and each later click flips the order.
    /// </summary>
    protected void grdDematProcessing_Sorting(object sender, GridViewSortEventArgs e)
    {
        string sortExpression = e.SortExpression;


        if (GridViewSortDirection == SortDirection.Ascending)
        {
            GridViewSortDirection = SortDirection.Descending;

            SortGridView(sortExpression, " DESC");

        }
        else
        {
            GridViewSortDirection = SortDirection.Ascending;

            SortGridView(sortExpression, " ASC");
        }
    }
    /// <summary>
    /// Kept in ViewState so it survives postbacks; the first read stores Ascending as the default.
    /// </summary>
    public SortDirection GridViewSortDirection
    {
        get
        {
            if (ViewState["sortDirection"] == null)
                ViewState["sortDirection"] = SortDirection.Ascending;

            return (SortDirection)ViewState["sortDirection"];
        }
        set { ViewState["sortDirection"] = value; }
    }
    /// <summary>
    /// Rebinds from the DataSet that BindGrid stored in ViewState, so a Show must have run on this
    /// page before sorting. For example, the expression "Name" with " DESC" becomes the sort string
    /// "Name DESC". The footer is then rebuilt the same way BindGrid builds it.
    /// </summary>
    private void SortGridView(string sortExpression, string direction)
    {

        DataSet tempDataSet = (DataSet)ViewState["DS"];
        DataTable PageDataTable = tempDataSet.Tables[0];
        DataView dataView = new DataView(PageDataTable);


        dataView.Sort = sortExpression + direction;
        grdDematProcessing.DataSource = dataView;
        grdDematProcessing.DataBind();
        grdDematProcessing.FooterRow.Cells[1].Text = "Total";
        grdDematProcessing.FooterRow.Cells[2].Text = oDbConverter.getFormattedvaluewithoriginalsign(Convert.ToDecimal(tempDataSet.Tables[1].Rows[0][0].ToString()));
        grdDematProcessing.FooterRow.Cells[2].HorizontalAlign = HorizontalAlign.Right;
        grdDematProcessing.FooterRow.Cells[4].HorizontalAlign = HorizontalAlign.Right;
        grdDematProcessing.FooterRow.Cells[2].ForeColor = System.Drawing.Color.White;
        grdDematProcessing.FooterRow.Cells[1].ForeColor = System.Drawing.Color.White;
        grdDematProcessing.FooterRow.Cells[4].ForeColor = System.Drawing.Color.White;
        grdDematProcessing.FooterRow.Cells[2].Font.Bold = true;
        grdDematProcessing.FooterRow.Cells[1].Font.Bold = true;
        grdDematProcessing.FooterRow.Cells[4].Font.Bold = true;
        grdDematProcessing.FooterRow.Cells[2].Wrap = false;
        grdDematProcessing.FooterRow.Cells[4].Wrap = false;
    }
    /// <summary>
    /// Runs whenever rows are created, including rebinds after sorting. It names header columns 2
    /// and 3 after the selected source and target accounts with " Bal" added.
    /// </summary>
    protected void grdDematProcessing_RowCreated(object sender, GridViewRowEventArgs e)
    {
        GridViewRow gvr = e.Row;
        if (e.Row.RowType == DataControlRowType.Header)
        {
            gvr.Cells[2].Text = cmbSourceAc.SelectedItem.Text + " Bal";
            gvr.Cells[3].Text = cmbTargetAc.SelectedItem.Text + " Bal";
        }
    }
    /// <summary>
    /// Fills the source, target and residual lists from the same main accounts whose sub-ledger
    /// type is Customers or Brokers. Inserting at index Rows.Count places the extra entry after all
    /// bound items. "Other Account" is added to the target list and "--Select--" to the residual
    /// list, both with value "O". BindGrid reads "O" in the residual list as no residual chosen,
    /// while btnSave_Click reads it in the target list as the other-account choice.
    /// </summary>
    public void BindAccounts()
    {
        DataTable dtAccount = oDBEngine.GetDataTable("Master_MainAccount", "MainAccount_AccountCode,MainAccount_Name", "MainAccount_SubLedgerType in ('Customers','Brokers')");
        cmbSourceAc.Items.Clear();
        cmbSourceAc.DataSource = dtAccount.DefaultView;
        cmbSourceAc.DataValueField = "MainAccount_AccountCode";
        cmbSourceAc.DataTextField = "MainAccount_Name";
        cmbSourceAc.DataBind();
        cmbSourceAc.SelectedValue = "SYSTM00001";
        cmbTargetAc.Items.Clear();
        cmbTargetAc.DataSource = dtAccount.DefaultView;
        cmbTargetAc.DataValueField = "MainAccount_AccountCode";
        cmbTargetAc.DataTextField = "MainAccount_Name";
        cmbTargetAc.DataBind();
        cmbTargetAc.SelectedValue = "SYSTM00002";

        cmbTargetAc.Items.Insert(dtAccount.Rows.Count, new ListItem("Other Account", "O"));
        cmbResidualTargetAc.Items.Clear();
        cmbResidualTargetAc.DataSource = dtAccount.DefaultView;
        cmbResidualTargetAc.DataValueField = "MainAccount_AccountCode";
        cmbResidualTargetAc.DataTextField = "MainAccount_Name";
        cmbResidualTargetAc.DataBind();
        // Setting SelectedIndex below to the appended "--Select--" entry is what leaves the
        // residual list on its placeholder.
        cmbResidualTargetAc.SelectedValue = "O";
        cmbResidualTargetAc.Items.Insert(dtAccount.Rows.Count, new ListItem("--Select--", "O"));
        cmbResidualTargetAc.SelectedIndex = dtAccount.Rows.Count;


    }
    /// <summary>
    /// Looks up the sub-ledger type of the new source account and rebinds the target and residual
    /// lists to accounts of that type ordered by name. The type lookup needs a matching account row
    /// for Rows[0]. The "Other Account" entry is not added back to the target list here; the
    /// residual list gets its "--Select--" entry again, selected.
    /// </summary>
    protected void cmbSourceAc_SelectedIndexChanged(object sender, EventArgs e)
    {
        DataTable dt = oDBEngine.GetDataTable("Master_MainAccount", "MainAccount_SubLedgerType", "MainAccount_AccountCode='" + cmbSourceAc.SelectedItem.Value.Replace("'", "''") + "'", "MainAccount_Name");
        cmbTargetAc.Items.Clear();
        DataTable dtAccount = oDBEngine.GetDataTable("Master_MainAccount", "MainAccount_AccountCode,MainAccount_Name", "MainAccount_SubLedgerType='" + dt.Rows[0][0].ToString().Replace("'", "''") + "'", "MainAccount_Name");
        cmbTargetAc.DataSource = dtAccount;
        cmbTargetAc.DataBind();
        cmbTargetAc.Focus();
        cmbTargetAc.SelectedItem.Selected = true;

        cmbResidualTargetAc.Items.Clear();
        cmbResidualTargetAc.DataSource = dtAccount;
        cmbResidualTargetAc.DataBind();
        cmbResidualTargetAc.Items.Insert(dtAccount.Rows.Count, new ListItem("--Select--", "O"));
        cmbResidualTargetAc.SelectedIndex = dtAccount.Rows.Count;
        // Runs the client Page_Load function again after the postback, as the first load does.
        Page.ClientScript.RegisterStartupScript(this.GetType(), "Bind1234", "<script language='JavaScript'>Page_Load();</script>");
    }
}
