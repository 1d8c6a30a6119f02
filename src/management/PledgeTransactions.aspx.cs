/*
 * Lets a user load holdings through the Report_DeliveryProcessing stored procedure for a chosen
 * release-from account, tick rows and enter release quantities, and post the ticked rows to
 * Process_PledgeTransfer as XML, with the posting tied to a release-to account. It can also export
 * the loaded rows to Excel or PDF. On first load, Page_Load sets the date and calls AccountFetch,
 * which fills the from-account list and then calls TransferTo, so the to-account list always
 * follows the current from-selection. Procedure fills the shared ds and keeps it in ViewState
 * twice: as XML, which btnshow_Click rebinds from, and as a DataSet, which export reads.
 * RaiseCallbackEvent stores its reply in the data field, and GetCallbackResult returns it in the
 * same callback request.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Data.SqlClient;
using System.IO;

public partial class management_PledgeTransactions : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// Provides the date edit format, the date display text, the DataTable-to-XML conversion and
    /// the money formatting used below.
    /// </summary>
    Converter oconverter = new Converter();
    /// <summary>
    /// Built from the same DBConnectionDefault app setting that Procedure and ProcessingSpCall pass
    /// straight to SqlConnection.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Shared: Procedure fills it, btnshow_Click refills it from the ViewState XML, and export
    /// replaces it with the ViewState DataSet.
    /// </summary>
    DataSet ds = new DataSet();
    ExcelFile objExcel = new ExcelFile();
    /// <summary>
    /// These three one-slot arrays form the parameter list for SQLProcedures.SelectProcedureArr,
    /// and AccountFetch overwrites slot 0 on each call.
    /// </summary>
    public string[] InputName = new String[1];
    public string[] InputType = new String[1];
    public string[] InputValue = new String[1];
    /// <summary>
    /// Set by RaiseCallbackEvent and returned by GetCallbackResult, which ASP.NET calls in that
    /// order during one callback.
    /// </summary>
    string data;
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // A missing userid only queues the client SignOff script, and the rest of Page_Load still
        // runs.
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        if (!IsPostBack)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
            DtTransferDate.EditFormatString = oconverter.GetDateFormat("Date");
            // The database date goes through ToShortDateString and back through ToDateTime, which
            // drops the time part, so the picker holds midnight of the server's day.
            DtTransferDate.Value = Convert.ToDateTime(oDBEngine.GetDate().ToShortDateString());
            AccountFetch();
        }
        // Registered on every request, not only the first, so the client CallServer function still
        // exists after any postback.
        String cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        String callbackScript;
        callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }

    /// <summary>
    /// Takes "Kind~item,item" where each item is "id;name" and keeps only the ids. For example,
    /// "Branch~3;North,7;South" becomes "Branch~3,7". For Clients the id is cut at its first '-'
    /// and quoted, so "Clients~A12-X;Ann" becomes "Clients~'A12'". Every item must contain a ';'
    /// and the argument a '~', or indexing throws. A kind other than the four named ones leaves
    /// data unset in this call. Procedure later reads such lists from the hidden fields.
    /// </summary>
    public void RaiseCallbackEvent(String eventArgument)
    {
        string[] MainData = eventArgument.Split('~');
        string[] Contents = MainData[1].Split(',');
        string ContentsNV, ContentsValue;
        ContentsNV = "";
        ContentsValue = "";
        for (int i = 0; i < Contents.Length; i++)
        {
            if (MainData[0] != "Clients")
            {
                string[] ID_Name = Contents[i].Split(';');
                if (ContentsNV == "")
                {
                    ContentsNV = ID_Name[0];
                    ContentsValue = ID_Name[0] + ";" + ID_Name[1];
                }
                else
                {
                    ContentsNV = ContentsNV + "," + ID_Name[0];
                    ContentsValue = ContentsValue + "," + ID_Name[0] + ";" + ID_Name[1];
                }
            }
            else
            {
                string[] ID_Name = Contents[i].Split(';');
                string[] s = ID_Name[0].Split('-');
                if (ContentsNV == "")
                {
                    ContentsNV = "'" + s[0] + "'";
                    ContentsValue = "'" + s[0] + "';" + ID_Name[1];
                }
                else
                {
                    ContentsNV = ContentsNV + ",'" + s[0] + "'";
                    ContentsValue = ContentsValue + ",'" + s[0] + "';" + ID_Name[1];
                }
            }
        }
        if (MainData[0] == "Clients")
        {
            data = "Clients~" + ContentsNV;
        }
        else if (MainData[0] == "ScripsExchange")
        {
            data = "ScripsExchange~" + ContentsNV;
        }
        else if (MainData[0] == "Group")
        {
            data = "Group~" + ContentsNV;
        }
        else if (MainData[0] == "Branch")
        {
            data = "Branch~" + ContentsNV;
        }
    }
    public string GetCallbackResult()
    {
        return data;
    }
    /// <summary>
    /// Fills the group-type list only when grouping by group (value "1") and no group has yet been
    /// chosen into HiddenField_Group.
    /// </summary>
    protected void btnhide_Click(object sender, EventArgs e)
    {
        if (ddlGroup.SelectedItem.Value.ToString() == "1" && HiddenField_Group.Value.ToString().Trim() == "")
        {
            BindGroup();
        }
    }
    /// <summary>
    /// Both branches put the "Select GroupType" item with value "0" at index 0, so the list is
    /// never empty even when the master table has no types.
    /// </summary>
    public void BindGroup()
    {
        ddlgrouptype.Items.Clear();
        DataTable dtGrouptype = oDBEngine.GetDataTable("tbl_master_groupmaster", "distinct gpm_Type", null);
        if (dtGrouptype.Rows.Count > 0)
        {
            ddlgrouptype.DataSource = dtGrouptype;
            ddlgrouptype.DataTextField = "gpm_Type";
            ddlgrouptype.DataValueField = "gpm_Type";
            ddlgrouptype.DataBind();
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
            dtGrouptype.Dispose();
        }
        else
        {
            ddlgrouptype.Items.Insert(0, new ListItem("Select GroupType", "0"));
        }
    }
    /// <summary>
    /// Builds a WHERE clause and passes it as the single varchar "Criteria" parameter of
    /// Fetch_AccountName. The results fill the from-account list. Both branches pick the same two
    /// account types for the session company, skip closed accounts, and differ only in the order of
    /// the IN list. Session LastCompany must be set, or ToString throws. TransferTo runs last
    /// because the to-list excludes the from-account just selected.
    /// </summary>
    void AccountFetch()
    {
        InputName[0] = "Criteria";
        InputType[0] = "V";
        ddlReleaseFromAc.Items.Clear();
        if (ddlAccountType.SelectedItem.Value.ToString().Trim() == "M")
        {
            // isnull maps a null closed flag to 'O', so accounts with no flag count as open.
            InputValue[0] = " where rtrim(DPACCounts_AccountType) in ('[MRGINP]','[MRGINR]') and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "' and isnull(DpAccounts_IsClosed,'O')<>'C'";
        }
        else
        {
            InputValue[0] = " where rtrim(DPACCounts_AccountType) in ('[MRGINR]','[MRGINP]') and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + "' and isnull(DpAccounts_IsClosed,'O')<>'C'";
        }
        DataTable dtdeliveryac = SQLProcedures.SelectProcedureArr("[Fetch_AccountName]", InputName, InputType, InputValue);
        ddlReleaseFromAc.DataTextField = "ShortName";
        ddlReleaseFromAc.DataValueField = "ID";
        ddlReleaseFromAc.DataSource = dtdeliveryac;
        ddlReleaseFromAc.DataBind();
        dtdeliveryac.Dispose();

        TransferTo();
    }
    /// <summary>
    /// Procedure must run first because it rewrites ViewState["dataset"]. The grid is then bound
    /// from that XML round-trip, not from the ds that Procedure filled directly.
    /// </summary>
    protected void btnshow_Click(object sender, EventArgs e)
    {
        Procedure();
        ds.Clear();
        System.IO.StringReader xmlSreadermain = new System.IO.StringReader((string)ViewState["dataset"]);
        ds.ReadXml(xmlSreadermain);
        if (ds.Tables[0].Rows.Count > 0)
        {
            gridbind(ds);
            ScriptManager.RegisterStartupScript(this, this.GetType(), "RecordDisplay", "RecordDisplay();", true);
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "alertstatus('No Record Found !! ');", true);
            return;
        }
    }
    /// <summary>
    /// Runs Report_DeliveryProcessing with session year, company and branch hierarchy. Client,
    /// scrip and group each go as "ALL" when their All radio is checked, and otherwise as the id
    /// list the callback left in the hidden field. ddlGroup value "0" groups by branch with GrpType
    /// "BRANCH". Any other value sends the selected text of ddlgrouptype as GrpType. SegmentID,
    /// PayoutDate and ActType are sent as "NA", and Type as "PL".
    /// </summary>
    void Procedure()
    {
        using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = connection;
            cmd.CommandText = "[Report_DeliveryProcessing]";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Finyear", HttpContext.Current.Session["LastFinYear"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString().Trim());
            cmd.Parameters.AddWithValue("@SegmentID", "NA");
            cmd.Parameters.AddWithValue("@PayoutDate", "NA");
            if (rdbClientALL.Checked == true)
            {
                cmd.Parameters.AddWithValue("@Client", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Client", HiddenField_Client.Value);
            }
            cmd.Parameters.AddWithValue("@branchhiearchy", HttpContext.Current.Session["userbranchHierarchy"].ToString().Trim());
            if (rdbScripAll.Checked == true)
            {
                cmd.Parameters.AddWithValue("@Scrip", "ALL");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Scrip", HiddenField_Scrip.Value);
            }
            if (ddlGroup.SelectedItem.Value.ToString() == "0")
            {
                if (rdbranchAll.Checked == true)
                {
                    cmd.Parameters.AddWithValue("@GrpId", "ALL");
                }
                else
                {
                    cmd.Parameters.AddWithValue("@GrpId", HiddenField_Branch.Value);
                }
                cmd.Parameters.AddWithValue("@GrpType", "BRANCH");
            }
            else
            {
                if (rdddlgrouptypeAll.Checked == true)
                {
                    cmd.Parameters.AddWithValue("@GrpId", "ALL");
                }
                else
                {
                    cmd.Parameters.AddWithValue("@GrpId", HiddenField_Group.Value);
                }
                cmd.Parameters.AddWithValue("@GrpType", ddlgrouptype.SelectedItem.Text.ToString().Trim());
            }
            cmd.Parameters.AddWithValue("@Type", "PL");
            cmd.Parameters.AddWithValue("@ReleaseAcDetails", ddlReleaseFromAc.SelectedItem.Value.ToString().Trim());
            cmd.Parameters.AddWithValue("@ActType", "NA");

            string spname;
            spname = "Exec " + cmd.CommandText.ToString();
            for (int i = 0; i < cmd.Parameters.Count; i++)
            {
                spname = spname + " " + Convert.ToString(cmd.Parameters[i].ParameterName) + "='" + Convert.ToString(cmd.Parameters[i].SqlValue) + "',\n";
            }
            spname = spname.Substring(0, spname.Length - 1);

            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = cmd;
            // A CommandTimeout of 0 lets the command wait without a time limit. Fill opens and
            // closes the connection itself.
            cmd.CommandTimeout = 0;
            // Reset drops tables and schema as well as rows, so a previous result's columns cannot
            // carry over into this fill.
            ds.Reset();
            ds.Clear();
            da.Fill(ds);
            da.Dispose();

            StringWriter sw = new StringWriter();
            ds.WriteXml(sw);
            // The XML string serves rebinding in btnshow_Click, and the DataSet object serves
            // export on a later postback.
            ViewState["dataset"] = sw.ToString();
            ViewState["datasetexport"] = ds;
        }
    }
    /// <summary>
    /// Binds the first result table and writes a one-row summary above the grid with the transfer
    /// date and the from and to account names. Convert.ToChar(34) inserts a double quote around
    /// attribute values.
    /// </summary>
    void gridbind(DataSet ds)
    {
        grdInterAcTransfer.DataSource = ds.Tables[0];
        grdInterAcTransfer.DataBind();
        string str = string.Empty;
        str = "<table width=\"50%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
        str = str + "<tr style=\"background-color:lavender ;text-align:left\">";
        str = str + "<td align=\"left\" nowrap=\"nowrap;\">";
        str = str + " <b>Transfer Date : </b> " + oconverter.ArrangeDate2(DtTransferDate.Value.ToString()) + "";
        str = str + " ;<b>Release From : </b> " + ddlReleaseFromAc.SelectedItem.Text.ToString().Trim() + "";
        str = str + " ; <b>Release To : </b> " + ddlReleaseToAc.SelectedItem.Text.ToString().Trim() + "</td>";

        str = str + "</tr>";
        str = str + "</table>";
        divdisplay.InnerHtml = str;
    }
    /// <summary>
    /// Each data row gets the id "row" plus its index, for example "row0" or "row1". Its click
    /// handler receives that id and the grid's Rows.Count as read when the row is created.
    /// </summary>
    protected void grdInterAcTransfer_RowCreated(object sender, GridViewRowEventArgs e)
    {
        string id = string.Empty;
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            id = "row" + e.Row.RowIndex;
            e.Row.Attributes.Add("id", "row" + e.Row.RowIndex);
            e.Row.Attributes.Add("onclick", "ChangeRowColor('" + id + "','" + grdInterAcTransfer.Rows.Count + "')");
        }
    }
    /// <summary>
    /// The release box's focus-out handler receives the row's quantity and release quantity label
    /// texts, so the client fn_Releaseqty can check the typed value against them.
    /// </summary>
    protected void grdInterAcTransfer_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            Label lblQuantity = (Label)e.Row.FindControl("lblQuantity");
            Label lblReleaseQty = (Label)e.Row.FindControl("lblReleaseQty");
            ((TextBox)e.Row.FindControl("txtReleaseQty")).Attributes.Add("onfocusout", "javascript:fn_Releaseqty(this,'" + lblQuantity.Text.ToString().Trim() + "',this.value,'" + lblReleaseQty.Text.ToString().Trim() + "')");
        }
    }
    protected void btnProcessing2_Click(object sender, EventArgs e)
    {
        ProcessingSpCall();
    }
    protected void btnProcessing1_Click(object sender, EventArgs e)
    {
        ProcessingSpCall();

    }
    /// <summary>
    /// Collects the ticked rows into a six-column table, filled by column index 0 to 5, so the Add
    /// order above fixes which value lands in which column. The table is converted to XML and
    /// posted with Process_PledgeTransfer. Both processing buttons come here.
    /// </summary>
    void ProcessingSpCall()
    {
        int Result = 0;

        DataTable dt = new DataTable();
        dt.Columns.Add(new DataColumn("CustomerID", typeof(string)));
        dt.Columns.Add(new DataColumn("Productid", typeof(string)));
        dt.Columns.Add(new DataColumn("Isin", typeof(string)));
        dt.Columns.Add(new DataColumn("Quantity", typeof(decimal)));
        dt.Columns.Add(new DataColumn("SegID", typeof(string)));
        dt.Columns.Add(new DataColumn("Reference", typeof(string)));


        foreach (GridViewRow row in grdInterAcTransfer.Rows)
        {
            Label lblCustomerID = (Label)row.FindControl("lblCustomerID");
            Label lblProductid = (Label)row.FindControl("lblProductid");
            Label lblIsin = (Label)row.FindControl("lblIsin");
            TextBox txtReleaseQty = (TextBox)row.FindControl("txtReleaseQty");
            Label lblSegID = (Label)row.FindControl("lblSegID");
            Label lblReference = (Label)row.FindControl("lblReference");


            CheckBox chkSelected = (CheckBox)row.FindControl("chkSelected");

            decimal releaseQty;
            // A ticked row whose text does not parse as a decimal stops the whole run before
            // anything is posted, even if earlier rows were valid.
            if (chkSelected.Checked == true && !decimal.TryParse(txtReleaseQty.Text, out releaseQty))
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "alertstatus('Enter a release quantity for each ticked row.');", true);
                return;
            }
            // Skipping compares trimmed text, so only an exact "0" is left out. A ticked "0.0"
            // passes and is posted.
            if (chkSelected.Checked == true && txtReleaseQty.Text.ToString().Trim() != "0")
            {
                DataRow storedValuesRow = dt.NewRow();
                storedValuesRow[0] = lblCustomerID.Text.ToString().Trim();
                storedValuesRow[1] = lblProductid.Text.ToString().Trim();
                storedValuesRow[2] = lblIsin.Text.ToString().Trim();
                // The raw text goes into the decimal Quantity column, and DataRow converts it to
                // that column type when it is stored.
                storedValuesRow[3] = txtReleaseQty.Text;
                storedValuesRow[4] = lblSegID.Text.ToString().Trim();
                storedValuesRow[5] = lblReference.Text.ToString().Trim();
                dt.Rows.Add(storedValuesRow);
            }

        }

        //fetch pages
        string myurl = System.Web.HttpContext.Current.Request.Url.ToString();
        // Splitting an absolute URL on '/' gives the scheme with its colon, an empty part, the
        // host and then the path segments. Index 5 is therefore the third path segment, and the
        // URL must have at least that many.
        string[] strProductPage = myurl.Split('/');
        // Quotes are doubled because the name is placed inside a quoted LIKE pattern that also
        // filters on the session's last segment.
        string pageName = strProductPage[5].Replace("'", "''");
        DataTable dtMenu = oDBEngine.GetDataTable("tbl_trans_menu ", "mnu_id ",
            " mnu_menuLink like '%" + pageName + "%' and mnu_segmentid='" + HttpContext.Current.Session["userlastsegment"] + "'");
        // With no matching menu row nothing is posted and no message is shown. With no ticked rows
        // the XML is still posted.
        if (dtMenu.Rows.Count > 0)
        {
            string TableReport = oconverter.ConvertDataTableToXML(dt);

            string connectionString = ConfigurationManager.AppSettings["DBConnectionDefault"];
            SqlConnection con = new SqlConnection(connectionString);
            con.Open();
            SqlCommand cmd = new SqlCommand("[Process_PledgeTransfer]", con);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("@TABLEReport", TableReport);

            cmd.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CompanyID", Session["LastCompany"].ToString());

            // The picker value becomes the posting date, while the transfer date shown on screen
            // comes from the same control.
            cmd.Parameters.AddWithValue("@PositingDate", Convert.ToDateTime(DtTransferDate.Value));

            cmd.Parameters.AddWithValue("@MenuId", dtMenu.Rows[0]["mnu_id"].ToString().Trim());
            if (txtRemarks.Text.ToString().Trim() == "")
            {
                cmd.Parameters.AddWithValue("@Remarks", "NA");
            }
            else
            {
                cmd.Parameters.AddWithValue("@Remarks", txtRemarks.Text.ToString().Trim());
            }

            cmd.Parameters.AddWithValue("@Createuser", Session["userid"].ToString());

            cmd.Parameters.AddWithValue("@ReleaseFromAcDetails", ddlReleaseFromAc.SelectedItem.Value.ToString().Trim());
            cmd.Parameters.AddWithValue("@ReleaseToAcDetails", ddlReleaseToAc.SelectedItem.Value.ToString().Trim());

            cmd.Parameters.AddWithValue("@Segmentid", Session["usersegid"].ToString().Trim());
            cmd.CommandTimeout = 0;
            try
            {
                // The finally block closes the connection even when execution throws, and the
                // exception still propagates to the caller.
                Result = cmd.ExecuteNonQuery();
            }
            finally
            {
                con.Close();
            }
            // The success alert appears only when ExecuteNonQuery reports a positive affected-row
            // count. Otherwise no message is shown.
            if (Result > 0)
            {
                ScriptManager.RegisterStartupScript(this, this.GetType(), "alertstatus", "alertstatus('Processing Successfully !!');", true);
            }

        }

    }
    protected void btnTrsferTo_Click(object sender, EventArgs e)
    {
        TransferTo();
    }
    /// <summary>
    /// Fills the to-account list with values shaped "id~dpid~clientid~type~cmbpid~segment", which
    /// ProcessingSpCall sends whole as ReleaseToAcDetails. The first '~' part of the from-account
    /// value is taken as its id, quote-doubled, and excluded. Only segment "0", open accounts of
    /// the session company are listed.
    /// </summary>
    void TransferTo()
    {
        string[] _actType = ddlReleaseFromAc.SelectedItem.Value.Split('~');
        string releaseFromAcId = ddlReleaseFromAc.SelectedValue.Split('~')[0].Trim().Replace("'", "''");
        DataTable dtdeliveryac = null;
        if (ddlAccountType.SelectedItem.Value.ToString().Trim() == "M")
        {
            // The first argument opens a derived table, the third closes it with "as T1", and the
            // fourth orders it. In this branch only the [MRGINP] half excludes the from-account,
            // and [MRGINR] rows sort first.
            dtdeliveryac = oDBEngine.GetDataTable(@"(Select cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)
            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,
            rtrim(DPACCounts_ShortName) as ShortName  from master_dpaccounts
            where rtrim(DPACCounts_AccountType) ='[MRGINP]' and DPACCounts_ExchangeSegmentID='0' and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + @"' 
            and isnull(DpAccounts_IsClosed,'0')<>'C' and dpaccounts_id<>'" + releaseFromAcId + @"'
            union all
            SELECT cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)
            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,
            rtrim(DPACCounts_ShortName) as ShortName From master_dpaccounts", "*", @"rtrim(DPACCounts_AccountType)='[MRGINR]' and DPACCounts_ExchangeSegmentID='0' and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + @"'
            and isnull(DpAccounts_IsClosed,'0')<>'C') as T1", @"Case 
                When ID like '%MRGINR%' Then 1
                When ID like '%MRGINP%' Then 2
             End");
        }
        else
        {
            // Mirror of the branch above: only the [MRGINR] half excludes the from-account, and
            // [MRGINP] rows sort first.
            dtdeliveryac = oDBEngine.GetDataTable(@"( SELECT cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)
            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,
            rtrim(DPACCounts_ShortName) as ShortName From master_dpaccounts", "*", @"rtrim(DPACCounts_AccountType)='[MRGINR]'  and DPACCounts_ExchangeSegmentID='0' and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + @"'
            and isnull(DpAccounts_IsClosed,'0')<>'C' and dpaccounts_id<>'" + releaseFromAcId + @"'
            union all
             Select cast(DPAccounts_ID as varchar)+'~'+rtrim(DPACCounts_DPID)+'~'+rtrim(DPACCounts_ClientID)+'~'+rtrim(DPACCounts_AccountType)
            +'~'+rtrim(isnull(DPACCounts_CMBPID,''))+'~'+rtrim(isnull(cast(DPACCounts_ExchangeSegmentID as varchar),'')) as ID,
            rtrim(DPACCounts_ShortName) as ShortName  from master_dpaccounts
            where rtrim(DPACCounts_AccountType)='[MRGINP]' and DPACCounts_ExchangeSegmentID='0'  and DPACCounts_CompanyID='" + Session["LastCompany"].ToString() + @"' 
            and isnull(DpAccounts_IsClosed,'0')<>'C') as T1", @"Case 
                When ID like '%MRGINP%' Then 1
                When ID like '%MRGINR%' Then 2
             End");
        }
        ddlReleaseToAc.DataTextField = "ShortName";
        ddlReleaseToAc.DataValueField = "ID";
        ddlReleaseToAc.DataSource = dtdeliveryac;
        ddlReleaseToAc.DataBind();
    }
    protected void btnAcoountTypeCHk_Click(object sender, EventArgs e)
    {
        AccountFetch();
    }
    protected void ddlExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        export();
    }
    /// <summary>
    /// Builds the export table from the first result table and adds a header block and a footer
    /// block before handing all three to ExcelFile.
    /// </summary>
    void export()
    {
        // This ViewState entry is written only by Procedure, so Show must have run earlier for
        // this page.
        ds = (DataSet)ViewState["datasetexport"];
        DataTable dt = new DataTable();
        // Copy then Clear keeps the columns but no rows, and the loop below refills the rows from
        // the source by column name.
        dt = ds.Tables[0].Copy();
        dt.Clear();
        // Columns 0 to 8 are renamed by position, so the result's first nine columns must line up
        // with these headings.
        dt.Columns[0].ColumnName = "Branch/Group";
        dt.Columns[1].ColumnName = "Client Name";
        dt.Columns[2].ColumnName = "UCC";
        dt.Columns[3].ColumnName = "Scrip";
        dt.Columns[4].ColumnName = "ISIN";
        dt.Columns[5].ColumnName = "Segment";
        dt.Columns[6].ColumnName = "Pledge OrderNum";
        dt.Columns[7].ColumnName = "Main Quantity";
        dt.Columns[8].ColumnName = "Release Qty";

        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            DataRow row = dt.NewRow();
            row["Branch/Group"] = dr["GrpName"];
            row["Client Name"] = dr["ClientName"];
            row["UCC"] = dr["ClientUcc"];
            row["Scrip"] = dr["ScripName"];
            row["ISIN"] = dr["Isin"];
            row["Segment"] = dr["SegName"];
            row["Pledge OrderNum"] = dr["Reference"];
            if (dr["Quantity"] != DBNull.Value)
            {
                // Non-null quantities are reformatted with formatmoneyinUs, and nulls are copied
                // across as DBNull.
                row["Main Quantity"] = oconverter.formatmoneyinUs(Convert.ToDecimal(dr["Quantity"]));
            }
            else
            {
                row["Main Quantity"] = dr["Quantity"];
            }
            if (dr["OriginalQuantity"] != DBNull.Value)
            {
                row["Release Qty"] = oconverter.formatmoneyinUs(Convert.ToDecimal(dr["OriginalQuantity"]));
            }
            else
            {
                row["Release Qty"] = dr["OriginalQuantity"];
            }

            dt.Rows.Add(row);
        }
        // These names must still exist in the copy, so they have to be columns past index 8 that
        // the renames left alone, or Remove throws.
        dt.Columns.Remove("SegName");
        dt.Columns.Remove("Quantity");
        dt.Columns.Remove("OriginalQuantity");
        dt.Columns.Remove("DpAcId");

        // The company name fills the first header row, so a row for the session company must
        // exist.
        DataTable DTNEW1 = oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString() + "'");
        //Create instance for DataTable
        DataTable dtNew2 = new DataTable();
        dtNew2.Columns.Add(new DataColumn("Header", typeof(string)));
        DataRow hdrrow = dtNew2.NewRow();
        hdrrow[0] = Convert.ToString(DTNEW1.Rows[0][0]);
        dtNew2.Rows.Add(hdrrow);
        // Header rows are the company name, the title with the transfer date, then three blank
        // rows.
        DataRow hdrrow2 = dtNew2.NewRow();
        hdrrow2[0] = "Margin RePledge/RePledge Release Transfer" + ' ' + oconverter.ArrangeDate2(DtTransferDate.Value.ToString());
        dtNew2.Rows.Add(hdrrow2);
        DataRow myrow2 = dtNew2.NewRow();
        dtNew2.Rows.Add(myrow2);
        DataRow hdrrow1 = dtNew2.NewRow();
        dtNew2.Rows.Add(hdrrow1);

        DataRow myrow3 = dtNew2.NewRow();
        dtNew2.Rows.Add(myrow3);

        //Create instance for DataTable
        DataTable dtNew1 = new DataTable();
        // Footer rows are two blank rows followed by the end-of-report marker.
        dtNew1.Columns.Add(new DataColumn("Footer", typeof(string)));
        DataRow myrow = dtNew1.NewRow();
        dtNew1.Rows.Add(myrow);
        DataRow myrow1 = dtNew1.NewRow();
        dtNew1.Rows.Add(myrow1);
        DataRow myrow2q = dtNew1.NewRow();
        myrow2q[0] = "* * *  End Of Report * * *   ";
        dtNew1.Rows.Add(myrow2q);
        // Value "1" exports to Excel and "2" to PDF. Any other selection builds the tables but
        // exports nothing.
        if (ddlExport.SelectedItem.Value == "1")
        {
            objExcel.ExportToExcelforExcel(dt, "Margin RePledge/RePledge Release Transfer", "Total", dtNew2, dtNew1);
        }
        else if (ddlExport.SelectedItem.Value == "2")
        {
            objExcel.ExportToPDF(dt, "Margin RePledge/RePledge Release Transfer", "Total", dtNew2, dtNew1);
        }
    }
}
