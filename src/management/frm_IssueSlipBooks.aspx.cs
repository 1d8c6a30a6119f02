/*
 * Serves a page that issues slip books to an account. On each load it reads the "type" query value
 * into dp, wires the account box to a CDSL or NSDL name lookup, and fills the date and DP ID list
 * on first load only. The static GetContactName web method answers three client lookups, picked by
 * the fourth '~' field of its argument. ASPxComboBox1_Callback sends the form fields to a stored
 * procedure and returns its first row in cpDataExists. gridSign_CustomCallback fills the grid and
 * saves the same table in ViewState, which gridSign_CustomJSProperties then reads to send the last
 * transaction date, ledger balance and account name to the client.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
public partial class management_frm_IssueSlipBooks : System.Web.UI.Page, System.Web.UI.ICallbackEventHandler
{
    /// <summary>
    /// The connection string comes from the DBConnectionDefault app setting, and every DBEngine
    /// call on this page uses it.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);
    /// <summary>
    /// Holds the "type" query value on every request; "CDSL" or "NSDL" picks the lookup wiring, how
    /// the account is sent on insert, and MainAcId.
    /// </summary>
    public string dp;
    /// <summary>
    /// Set only by gridSign_CustomCallback when slip rows are found, and passed as the account id
    /// to OpeningBalance.
    /// </summary>
    string MainAcId;
    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a session user, the page registers the SignOff script but still runs the rest of
        // Page_Load.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        if (!ClientScript.IsStartupScriptRegistered("Today"))
        {
            ClientScript.RegisterStartupScript(typeof(Page), "Today", "<script>PageLoad();</script>");
        }
        // If the type parameter is absent, ToString throws, so the page must be opened with
        // ?type=... in the URL.
        dp = Request.QueryString["type"].ToString();
        // Any other type value leaves the account box with no keyup lookup.
        if (dp == "CDSL")
        {
            txtAccount.Attributes.Add("onkeyup", "CallAjax(this,'CDSLClientNames',event)");
        }
        else if (dp == "NSDL")
        {
            txtAccount.Attributes.Add("onkeyup", "CallAjax(this,'NSDLClientNames',event)");
        }
        // These steps run on first load only, so postbacks keep the date and DP ID the user chose.
        if (!IsPostBack)
        {
            txtDate.Value = oDBEngine.GetDate();
            BindDPID();
        }
        // Registers a client CallServer(arg, context) function that posts to this page's
        // ICallbackEventHandler and passes the result to ReceiveServerData.
        string cbReference = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
        string callbackScript = "function CallServer(arg, context){ " + cbReference + ";}";
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "CallServer", callbackScript, true);
    }
    private void BindDPID()
    {

        // Builds a derived table of exchange rows for the company last used in the user's segment.
        // Segment is the exchange short name plus '-' plus the segment id, or the membership type
        // when that name lookup gives null. Rows are kept where Segment matches that segment's
        // name, and each is shown as "company name-[TMCode]".
        ddlDPID.DataSource = oDBEngine.GetDataTable("(select exch_compId,exch_internalId,exch_TMCode, isnull((select exh_shortName from tbl_master_Exchange where exh_cntId=tbl_master_companyExchange.exch_exchId)+'-'+exch_segmentId,exch_membershiptype) as Segment from tbl_master_companyExchange where exch_compid in  (select top 1 ls_lastCompany from tbl_trans_Lastsegment where ls_lastSegment=" + HttpContext.Current.Session["userlastsegment"] + ")) as D ", "(select cmp_Name from tbl_master_company where cmp_internalid= exch_compid)+'-['+exch_TMCode +']' as companyname,exch_TMCode", "Segment in(select seg_name from tbl_master_segment where seg_id=" + HttpContext.Current.Session["userlastsegment"] + ")");
        ddlDPID.TextField = "companyname";
        ddlDPID.ValueField = "exch_TMCode";
        ddlDPID.SelectedIndex = 0;
        ddlDPID.DataBind();
    }
    [WebMethod]
    public static string GetContactName(string custid)
    {
        string[] paramName = new string[5];
        string[] paramType = new string[5];
        string[] paramValue = new string[5];
        string[] parts;
        parts = custid.Split('~');
        string SlipFrom = ""; string BookFrom = ""; string BookTo = "";
        if (parts[3] == "pre")
        {
            paramName[0] = "DpId";
            paramType[0] = "V";
            paramValue[0] = parts[0];

            paramName[1] = "SlipType";
            paramType[1] = "V";
            paramValue[1] = parts[1];
            paramName[2] = "SlipNoPrefix";
            paramType[2] = "V";
            // An empty prefix is sent as "!" rather than an empty string. For example, "D1~T~~pre"
            // sends SlipNoPrefix "!".
            if (parts[2] != "")
            {
                paramValue[2] = parts[2];
            }
            else
            {
                paramValue[2] = "!";
            }
            DataTable dt = SQLProcedures.SelectProcedureArr("ShowNxtSlip", paramName,
            paramType, paramValue);
            // With no row, the reply is "s,," with empty slip and book values.
            if (dt.Rows.Count > 0)
            {
                SlipFrom = dt.Rows[0]["DPSlipsStock_SlipFrom"].ToString();
                BookFrom = dt.Rows[0]["DPSlipsStock_BookFrom"].ToString();
            }
            else
            {
                SlipFrom = "";
            }
            // The reply format is "s,<next slip>,<book from>", and the client tells it apart from
            // the others by the leading tag.
            return "s," + SlipFrom.Trim() + "," + BookFrom.Trim();
        }
        if (parts[3] == "slip")
        {
            paramName[0] = "DpId";
            paramType[0] = "V";
            paramValue[0] = parts[0];
            paramName[1] = "SlipType";
            paramType[1] = "V";
            paramValue[1] = parts[1];
            paramName[2] = "SlipNoPrefix";
            paramType[2] = "V";
            if (parts[2] != "")
            {
                paramValue[2] = parts[2];
            }
            else
            {
                paramValue[2] = "!";
            }
            paramName[3] = "SlipFrom";
            paramType[3] = "V";
            paramValue[3] = parts[4];
            paramName[4] = "SlipTo";
            paramType[4] = "V";
            paramValue[4] = parts[5];
            DataTable dt = SQLProcedures.SelectProcedureArr("ShowBook", paramName,
               paramType, paramValue);
            string TotalBooks = "";
            // With no row, the reply is "b,,," with every field empty.
            if (dt.Rows.Count > 0)
            {
                BookFrom = dt.Rows[0]["bookfrom"].ToString();
                BookTo = dt.Rows[0]["bookto"].ToString();
                TotalBooks = dt.Rows[0]["TotalBooks"].ToString();
            }
            else
            {
                BookFrom = "";
            }
            return "b," + BookFrom.Trim() + "," + BookTo.Trim() + "," + TotalBooks;
        }

        // This reached for any mode other than "pre" or "slip", and it passes the book range
        // instead of the slip range.
        paramName[0] = "DpId";
        paramType[0] = "V";
        paramValue[0] = parts[0];

        paramName[1] = "SlipType";
        paramType[1] = "V";
        paramValue[1] = parts[1];
        paramName[2] = "SlipNoPrefix";
        paramType[2] = "V";
        if (parts[2] != "")
        {
            paramValue[2] = parts[2];
        }
        else
        {
            paramValue[2] = "!";
        }
        paramName[3] = "BookFrom";
        paramType[3] = "V";
        paramValue[3] = parts[6];
        paramName[4] = "BookTo";
        paramType[4] = "V";
        paramValue[4] = parts[7];
        DataTable dt1 = SQLProcedures.SelectProcedureArr("cdslAssignSlips", paramName, paramType, paramValue);

        // Reads columns 1 and 2 of the first row by position, so the procedure must return at
        // least one row with three columns.
        return "assignSlip," + dt1.Rows[0][1].ToString() + "," + dt1.Rows[0][2].ToString();
    }
    /// <summary>
    /// Arguments come from the page's server controls, not from e.Parameter. The first result row
    /// goes back to the client as the "col0,col1" pair in cpDataExists.
    /// </summary>
    protected void ASPxComboBox1_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        string parameter = e.Parameter.ToString();

        string[] Data = parameter.Split('~');
        DataTable dt = new DataTable();
        using (SqlConnection cn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand("insertMaster_DPSlipsStockIssue", cn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("DpId", ddlDPID.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("SlipType", ddlSlipType.SelectedItem.Value.ToString());
            if (dp == "CDSL")
            {
                // For CDSL, the first 8 characters of the hidden value are dropped, so
                // "12345678ABCD" sends "ABCD". A value shorter than 8 characters makes Substring
                // throw.
                cmd.Parameters.AddWithValue("Account", txtAccount_hidden.Text.Substring(8));
            }
            else if (dp == "NSDL")
            {
                cmd.Parameters.AddWithValue("Account", txtAccount_hidden.Text);
            }
            cmd.Parameters.AddWithValue("Poa", ddlPOA.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("IsLoosed", Cmb_IsSlipLoose.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("DisFormat", Cmb_DisFormat.SelectedItem.Value.ToString());

            string strDate = txtDate.Text;

            // The date text is reordered from DD-MM-YYYY to YYYY-MM-DD. Text with fewer than two
            // dashes throws on strSplitDate[2].
            string[] strSplitDate = strDate.Split('-');
            string newDate = strSplitDate[2] + "-" + strSplitDate[1] + "-" + strSplitDate[0];
            cmd.Parameters.AddWithValue("IssueDate", newDate);

            // Empty optional fields are sent as DBNull. Slip from and to are always sent as text,
            // even when empty.
            if (txtSeries.Text != "")
            {
                cmd.Parameters.AddWithValue("SlipNoPrefix", txtSeries.Text);
            }
            else
            {
                cmd.Parameters.AddWithValue("SlipNoPrefix", DBNull.Value);
            }

            if (txtBookNoFrom.Text != "")
            {
                cmd.Parameters.AddWithValue("BookNoFrom", txtBookNoFrom.Text);
            }
            else
            {
                cmd.Parameters.AddWithValue("BookNoFrom", DBNull.Value);
            }
            cmd.Parameters.AddWithValue("SlipNoFrom", txtSlipFrom.Text);
            cmd.Parameters.AddWithValue("SlipNoTo", txtSlipTo.Text);
            if (txtBookNoTo.Text != "")
            {
                cmd.Parameters.AddWithValue("BookNoTo", txtBookNoTo.Text);
            }
            else
            {
                cmd.Parameters.AddWithValue("BookNoTo", DBNull.Value);
            }
            if (txtTotalBook.Text != "")
            {
                cmd.Parameters.AddWithValue("TotalNoOfBooks", txtTotalBook.Text);
            }
            else
            {
                cmd.Parameters.AddWithValue("TotalNoOfBooks", DBNull.Value);
            }
            if (txtRemarks.Text != "")
            {
                cmd.Parameters.AddWithValue("Remarks", txtRemarks.Text);
            }
            else
            {
                cmd.Parameters.AddWithValue("Remarks", DBNull.Value);
            }
            cmd.Parameters.AddWithValue("user", Session["userid"].ToString());
            // A timeout of 0 lets the procedure run with no time limit.
            cmd.CommandTimeout = 0;

            SqlDataAdapter adap = new SqlDataAdapter();
            adap.SelectCommand = cmd;
            adap.Fill(dt);
        }

        // Needs at least two columns in the first row. An empty result throws here.
        ASPxComboBox1.JSProperties["cpDataExists"] = dt.Rows[0][0].ToString() + "," + dt.Rows[0][1].ToString();

    }
    /// <summary>
    /// Returned unchanged as the result of every CallServer callback.
    /// </summary>
    string data = "";
    void ICallbackEventHandler.RaiseCallbackEvent(string eventArgument)
    {

    }
    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }
    protected void BtnPrint1_Click(object sender, EventArgs e)
    {

    }
    #region _________________ Show Signature ___________________
    /// <summary>
    /// The account is sent as the full hidden text, without the 8-character trim that the insert
    /// callback applies for CDSL.
    /// </summary>
    protected void gridSign_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        string accountId = txtAccount_hidden.Text;

        string userSegId = System.Web.HttpContext.Current.Session["usersegid"].ToString();

        DataTable dt = new DataTable();

        using (SqlConnection cn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            using (SqlCommand cmd = new SqlCommand("sp_Fetch_doublecapture_EnteredSlipDetailByID", cn))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@dp", dp);
                // @dpId gets the session usersegid, not the DP ID chosen in the drop-down.
                cmd.Parameters.AddWithValue("@dpId", userSegId);
                cmd.Parameters.AddWithValue("@slipType", ddlSlipType.SelectedItem.Value.ToString());
                cmd.Parameters.AddWithValue("@AccountID", accountId);
                cmd.Parameters.AddWithValue("@usertype", Session["EntryProfileType"].ToString());
                cmd.CommandTimeout = 0;
                using (SqlDataAdapter adap = new SqlDataAdapter(cmd))
                {
                    dt.Clear();
                    adap.Fill(dt);
                    if (dt.Rows.Count > 0)
                    {
                        // MainAcId is chosen by dp, and any other dp value leaves it unset.
                        if (dp == "NSDL")
                        {
                            MainAcId = "SYSTM00043";
                        }
                        else if (dp == "CDSL")
                        {
                            MainAcId = "SYSTM00042";
                        }
                        gridSign.DataSource = dt;
                        gridSign.DataBind();
                        // The table is stored so that gridSign_CustomJSProperties can read its
                        // first row during rendering.
                        ViewState["Sign"] = dt;
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff1", "<script>AfterShowClickView_IfSlipExist();</script>");
                    }
                    else
                    {
                        dt.Clear();
                        // With no rows, the page shows an alert and runs PageLoad1 instead of
                        // AfterShowClickView_IfSlipExist.
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Record Not Exist');", true);
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff1", "<script>PageLoad1();</script>");
                    }
                }
            }
        }
    }
    #endregion

    protected void gridSign_CustomJSProperties(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewClientJSPropertiesEventArgs e)
    {
        // This only runs after a callback has found rows and stored them.
        if (ViewState["Sign"] != null)
        {
            DataTable dtBalance = new DataTable();
            DataTable dt1 = new DataTable();
            DataTable dt = new DataTable();

            dt = (DataTable)ViewState["Sign"];
            // Its first cell, the exchange internal id for the user's segment and company, is
            // passed to OpeningBalance.
            dt1 = oDBEngine.GetDataTable("tbl_master_companyexchange, tbl_master_segment", "exch_internalid", "exch_membershipType = seg_name and seg_id ='" + HttpContext.Current.Session["userlastsegment"].ToString() + "' and exch_compid='" + HttpContext.Current.Session["LastCompany"].ToString() + "'");
            if (dt.Rows.Count > 0)
            {
                // The balance is for MainAcId and the first slip row's ID, as of the date from
                // GetDate.
                dtBalance = oDBEngine.OpeningBalance(MainAcId, dt.Rows[0]["ID"].ToString(), oDBEngine.GetDate(), dt1.Rows[0][0].ToString(), System.Web.HttpContext.Current.Session["LastCompany"].ToString());
            }
            // Reads row 0 of the stored table, which holds a row only when the callback has stored
            // one.
            e.Properties["cpTranDateValue"] = dt.Rows[0]["LastTransDate"].ToString();
            e.Properties["cpLedgerBalance"] = dtBalance.Rows[0][0].ToString();
            e.Properties["cpBenID"] = dt.Rows[0]["AccName"].ToString();
        }
    }
}
