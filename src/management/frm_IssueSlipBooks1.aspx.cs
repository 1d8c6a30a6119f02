/*
 * Backs a page that issues DP slip books. The first load fills the issue date and the DP list, and
 * the account textbox calls a client-side lookup on each keyup. The static web method
 * GetContactName takes a tilde-separated string from the browser and uses its fourth field to pick
 * one of three stored procedures, answering with a comma-separated string tagged "s", "b" or
 * "assignSlip". The combo box callback reads the form controls, runs
 * insertMaster_DPSlipsStockIssue and sends the first result row back to the client in
 * cpDataExists.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
public partial class management_frm_IssueSlipBooks1 : System.Web.UI.Page
{
    DBEngine objEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);

    protected void Page_Load(object sender, EventArgs e)
    {
        // The key check keeps PageLoad() from being registered twice under the same "Today" key.
        if (!ClientScript.IsStartupScriptRegistered("Today"))
        {
            ClientScript.RegisterStartupScript(typeof(System.Web.UI.Page), "Today", "<script>PageLoad();</script>");
        }
        txtAccount.Attributes.Add("onkeyup", "CallAjax(this,'CDSLClientNames',event)");

        // The date and DP list are set only on the first request, so values the user picked are
        // not reset on postback.
        if (!IsPostBack)
        {
            txtDate.Value = objEngine.GetDate();
            BindDPID();
        }

    }

    private void BindDPID()
    {

        // The list binds to the DpIdSource data source control, showing compname and submitting
        // dp_dpid; index 0 is selected before binding.
        ddlDPID.DataSourceID = "DpIdSource";
        ddlDPID.TextField = "compname";
        ddlDPID.ValueField = "dp_dpid";
        ddlDPID.SelectedIndex = 0;
        ddlDPID.DataBind();

    }

    [System.Web.Services.WebMethod]
    public static string GetContactName(string custid)
    {
        string[] key, type, value;
        // Field layout: [0] DP id, [1] slip type, [2] prefix, [3] mode, [4]/[5] slip from/to,
        // [6]/[7] book from/to. For example "D1~T~~pre" needs only four fields, "slip" needs six
        // and any other mode needs eight.
        string[] split = custid.Split('~');
        string SlipFrom = "", BookFrom="";

        if (split[3] == "pre")
        {
            key = new string[5]; type = new string[5]; value = new string[5];

            key[0] = "DpId"; type[0] = "V"; value[0] = split[0];
            key[1] = "SlipType"; type[1] = "V"; value[1] = split[1];
            key[2] = "SlipNoPrefix"; type[2] = "V";
            if (split[2] != "")
            {
                value[2] = split[2];
            }
            else
            {
                // An empty prefix is sent to the procedure as "!" rather than as an empty string.
                value[2] = "!";
            }
            DataTable dt = SQLProcedures.SelectProcedureArr("ShowNxtSlip", key, type, value);
            if (dt.Rows.Count > 0)
            {
                SlipFrom = dt.Rows[0]["DPSlipsStock_SlipFrom"].ToString();
                BookFrom = dt.Rows[0]["DPSlipsStock_BookFrom"].ToString();
            }
            else
            {
                // With no stock row the reply is "s,,", since BookFrom is still empty too.
                SlipFrom = "";
            }
            return "s," + SlipFrom.Trim() + "," + BookFrom.Trim();
        }
        else if (split[3] == "slip")
        {
            key = new string[5]; type = new string[5]; value = new string[5];

            key[0] = "DpId"; type[0] = "V"; value[0] = split[0];
            key[1] = "SlipType"; type[1] = "V"; value[1] = split[1];
            key[2] = "SlipNoPrefix"; type[2] = "V";
            if (split[2] != "")
            {
                value[2] = split[2];
            }
            else
            {
                value[2] = "!";
            }
            key[3] = "SlipFrom"; type[3] = "V"; value[3] = split[4];
            key[4] = "SlipTo"; type[4] = "V"; value[4] = split[5];

            DataTable dt = SQLProcedures.SelectProcedureArr("ShowBook", key, type, value);
            if (dt.Rows.Count > 0)
            {
                SlipFrom = dt.Rows[0]["bookfrom"].ToString();
                BookFrom = dt.Rows[0]["bookto"].ToString();
            }
            else
            {
                // With no matching book the reply is "b,,".
                SlipFrom = "";
            }
            return "b," + SlipFrom.Trim() + "," + BookFrom.Trim();
        }
        else
        {
            key = new string[5]; type = new string[5]; value = new string[5];

            key[0] = "DpId"; type[0] = "V"; value[0] = split[0];
            key[1] = "SlipType"; type[1] = "V"; value[1] = split[1];
            key[2] = "SlipNoPrefix"; type[2] = "V";
            if (split[2] != "")
            {
                value[2] = split[2];
            }
            else
            {
                value[2] = "!";
            }
            key[3] = "BookFrom"; type[3] = "V"; value[3] = split[6];
            key[4] = "BookTo"; type[4] = "V"; value[4] = split[7];

            DataTable dt = SQLProcedures.SelectProcedureArr("cdslAssignSlips", key, type, value);

            // Reads the first row's second and third columns by position, not by name.
            return "assignSlip," + dt.Rows[0][1].ToString() + "," + dt.Rows[0][2].ToString();
        }
    }
    /// <summary>
    /// The values come from the page's controls; the callback parameter is split but its parts are
    /// not used below.
    /// </summary>
    protected void ASPxComboBox1_Callback(object source, DevExpress.Web.ASPxClasses.CallbackEventArgsBase e)
    {
        string Data = e.Parameter.ToString();
        string[] split = Data.Split('~');
        DataTable dt = new DataTable();
        using (SqlConnection myConn = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand("insertMaster_DPSlipsStockIssue", myConn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.AddWithValue("DpId", ddlDPID.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("SlipType", ddlSlipType.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("Account", txtAccount_hidden.Text);
            cmd.Parameters.AddWithValue("Poa", ddlPOA.SelectedItem.Value.ToString());
            cmd.Parameters.AddWithValue("IssueDate", txtDate.Text);
            if (txtSeries.Text != "")
            {
                cmd.Parameters.AddWithValue("SlipNoPrefix", txtSeries.Text);
            }
            else
            {
                cmd.Parameters.AddWithValue("SlipNoPrefix", System.DBNull.Value);
            }
            if (txtBookNoFrom.Text != "")
            {
                cmd.Parameters.AddWithValue("BookNoFrom", txtBookNoFrom.Text.ToString());
            }
            else
            {
                cmd.Parameters.AddWithValue("BookNoFrom", System.DBNull.Value);
            }
            cmd.Parameters.AddWithValue("SlipNoFrom", txtSlipFrom.Text);
            cmd.Parameters.AddWithValue("SlipNoTo", txtSlipTo.Text);

            if (txtBookNoTo.Text != "")
            {
                cmd.Parameters.AddWithValue("BookNoTo", txtBookNoTo.Text.ToString());
            }
            else
            {
                cmd.Parameters.AddWithValue("BookNoTo", System.DBNull.Value);
            }
            if (txtTotalBook.Text != "")
            {
                cmd.Parameters.AddWithValue("TotalNoOfBooks", txtTotalBook.Text.ToString());
            }
            else
            {
                // With no total given, both book numbers are cleared even if entered. Those
                // parameters must already have been added above, because indexing by name fails
                // for a missing parameter.
                cmd.Parameters.AddWithValue("TotalNoOfBooks", System.DBNull.Value);
                cmd.Parameters["BookNoTo"].Value = System.DBNull.Value;
                cmd.Parameters["BookNoFrom"].Value = System.DBNull.Value;
            }
            if (txtRemarks.Text != "")
            {
                cmd.Parameters.AddWithValue("Remarks", txtRemarks.Text.ToString());
            }
            else
            {
                cmd.Parameters.AddWithValue("Remarks", System.DBNull.Value);
            }
            // Needs a signed-in session, since ToString on a missing userid throws.
            cmd.Parameters.AddWithValue("user", Session["userid"].ToString());
            // A timeout of 0 lets the procedure run with no time limit.
            cmd.CommandTimeout = 0;
            SqlDataAdapter sda = new SqlDataAdapter();
            sda.SelectCommand = cmd;
            // Fill opens and closes the connection itself, so no explicit Open call is needed.
            sda.Fill(dt);
        }
        // The client reads cpDataExists as "first,second" from the first two columns of the
        // procedure's first row.
        ASPxComboBox1.JSProperties["cpDataExists"] = dt.Rows[0][0].ToString() + "," + dt.Rows[0][1].ToString();

    }


}
