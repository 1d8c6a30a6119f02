/*
 * Code-behind for a page that lists demat export batches for one export date and lets the user
 * cancel, re-date, delete or download them. bind() runs the BatchFetch_Cancel procedure for the
 * session's segment and the date in dtexec, and fills gridSummary; the other handlers act on grid
 * rows and call bind() again after a change. Cancel and save-date clear the batch fields of
 * matching trans_demattransactions rows. Delete runs in two steps: lnkDelete_Click stores the
 * permitted transaction ids in ViewState, and DeleteBatch reads them back, either at once or from
 * btnDelete_Click on a later postback.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Data;
using System.IO;
using System.Web.UI.WebControls;

public partial class management_batch_cancel_nsecm : System.Web.UI.Page, IRequiresSessionState
{
    /// <summary>
    /// Used only by lnkSaveFile_Click, to look up the stored export file name.
    /// </summary>
    DBEngine oDBEngine = new DBEngine("");

    protected void Page_Load(object sender, EventArgs e)
    {

        // On the first request the cancel-date controls start hidden; the button is shown again by
        // bind() only when batches are found.
        if (!IsPostBack)
        {
            ClientScript.RegisterStartupScript(typeof(Page), "HidCanDate", "<script>HideCanDate();</script>");
            btnCancelNDate.Visible = false;
        }

        // The key check keeps PageLoad() from being registered twice if something earlier in the
        // request already added it.
        if (!ClientScript.IsStartupScriptRegistered("Today"))
        {
            ClientScript.RegisterStartupScript(typeof(Page), "Today", "<script>PageLoad();</script>");
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "hide2", "height();", true);
    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        bind();
    }

    public void bind()
    {
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"].ToString()))
        {
            DataSet ds = new DataSet();
            using (SqlDataAdapter da = new SqlDataAdapter())
            {
                SqlCommand cmddt = new SqlCommand("BatchFetch_Cancel", con);
                cmddt.CommandType = CommandType.StoredProcedure;
                cmddt.Parameters.AddWithValue("@SegmentID", HttpContext.Current.Session["usersegid"]);
                // The three dash-separated parts of dtexec are reversed, so parts "d", "m", "y"
                // become "y-m-d". The update queries compare the same reversed text with the first
                // ten characters of a style-121 date, which is year-month-day, so dtexec must hold
                // day-month-year. Fewer than three parts throws IndexOutOfRangeException.
                cmddt.Parameters.AddWithValue("@ExportDate", dtexec.Text.Split('-')[2] + '-' + dtexec.Text.Split('-')[1] + '-' + dtexec.Text.Split('-')[0]);
                da.SelectCommand = cmddt;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                da.Fill(ds);

                if (cmddt != null)
                {
                    cmddt.Dispose();
                }
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }

                DataView view = new DataView();
                // Assumes the procedure returns at least one result set; with none, Tables[0]
                // throws.
                view.Table = ds.Tables[0];
                view.Sort = "DematTransactions_BatchExportDate";
                gridSummary.DataSource = view;
                gridSummary.DataBind();

                // The cancel and cancel-with-date buttons are shown only when the chosen date has
                // batches.
                if (ds.Tables[0].Rows.Count != 0)
                {
                    cmdcancel.Visible = true;
                    btnCancelNDate.Visible = true;
                }
                else
                {
                    cmdcancel.Visible = false;
                    btnCancelNDate.Visible = false;
                }
                // Re-sent because a postback drops startup scripts registered on earlier requests.
                ClientScript.RegisterStartupScript(typeof(Page), "HidCanDate", "<script>HideCanDate();</script>");
            }
        }
    }

    protected void cmdcancel_Click(object sender, EventArgs e)
    {
        String key = "";
        int ret = 0;

        // Each checked row gets its own connection and UPDATE. Cell 1 holds the batch number, cell
        // 3 the own-account label and cell 5 the batch type.
        for (int i = 0; i < gridSummary.Rows.Count; i++)
        {
            CheckBox chk = (CheckBox)gridSummary.Rows[i].FindControl("chb1");

            if (chk.Checked == true)
            {
                key = gridSummary.Rows[i].Cells[1].Text.Trim();
                // Convert.ToInt32 throws if the label text is empty or not a number, which stops
                // the loop after earlier rows are already updated.
                int int_ownAccount = Convert.ToInt32(((Label)gridSummary.Rows[i].Cells[3].FindControl("lblOwnAccount")).Text.Trim());

                using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"].ToString()))
                {
                    string query = "";

                    // POA and DDPI batches are matched on the T own-account column and on the
                    // first dash-separated token of the remarks. Every other type is matched on
                    // the S own-account column, with no remark filter.
                    if (gridSummary.Rows[i].Cells[5].Text.Trim() == "POA")
                    {
                        query = "Update trans_demattransactions set DematTransactions_BatchNumber=null , DematTransactions_BatchExportDate=null , DematTransactions_Slipnumber=null where DematTransactions_ownAccountT=@OwnAccount and left(convert(varchar,DematTransactions_BatchExportDate,121),10)=@ExportDate and DematTransactions_BatchNumber=@BatchNumber and dbo.fnSplit(replace(DematTransactions_Remarks,' ','-'),'-',1)='POA'";
                    }
                    else if (gridSummary.Rows[i].Cells[5].Text.Trim() == "DDPI")
                    {
                        query = "Update trans_demattransactions set DematTransactions_BatchNumber=null , DematTransactions_BatchExportDate=null , DematTransactions_Slipnumber=null where DematTransactions_ownAccountT=@OwnAccount and left(convert(varchar,DematTransactions_BatchExportDate,121),10)=@ExportDate and DematTransactions_BatchNumber=@BatchNumber and dbo.fnSplit(replace(DematTransactions_Remarks,' ','-'),'-',1)='DDPI'";
                    }
                    else
                    {
                        query = "Update trans_demattransactions set DematTransactions_BatchNumber=null , DematTransactions_BatchExportDate=null , DematTransactions_Slipnumber=null where DematTransactions_ownAccountS=@OwnAccount and left(convert(varchar,DematTransactions_BatchExportDate,121),10)=@ExportDate and DematTransactions_BatchNumber=@BatchNumber";
                    }
                    SqlCommand cmd = new SqlCommand(query, con);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@OwnAccount", int_ownAccount);
                    cmd.Parameters.AddWithValue("@ExportDate", dtexec.Text.Split('-')[2] + '-' + dtexec.Text.Split('-')[1] + '-' + dtexec.Text.Split('-')[0]);
                    cmd.Parameters.AddWithValue("@BatchNumber", key);
                    if (con.State != ConnectionState.Open)
                    {
                        con.Open();
                    }
                    int retcan = cmd.ExecuteNonQuery();
                    // Counts affected rows across all checked batches. The message and refresh
                    // below depend only on this total.
                    ret = ret + retcan;

                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }
        // When no row is checked or nothing matches, the user gets no message and the grid is not
        // rebound.
        if (ret > 0)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "successmsg", "<script>alert('Batch cancelled successfully.');</script>");
            bind();
        }
    }

    protected void lnkSaveFile_Click(object sender, EventArgs e)
    {
        LinkButton link = (LinkButton)sender;
        string filenm, filepath;
        // The file name comes from trans_exportfiles for the session segment, the batch number in
        // the link's CommandArgument and the type 'Demat Batch'. Single quotes are doubled because
        // the values are placed directly into the condition text.
        filenm = oDBEngine.GetFieldValue("trans_exportfiles", "ExportFiles_Name", "ExportFiles_segment='" + HttpContext.Current.Session["usersegid"].ToString().Replace("'", "''") + "' and ExportFiles_BatchNumber='" + link.CommandArgument.Replace("'", "''") + "' and ExportFiles_type='Demat Batch'", 1)[0, 0].ToString();
        filepath = Server.MapPath("~/ExportFiles/DematBatch/" + filenm);

        System.IO.FileInfo file = new System.IO.FileInfo(filepath);
        if (file.Exists)
        {
            // Headers must be added before Flush, because flushing sends them. Response.End stops
            // the rest of the page from being written into the download.
            Response.Clear();
            Response.AddHeader("Content-Disposition", "attachment;filename=" + file.Name);
            Response.AddHeader("Content-Length", file.Length.ToString());
            Response.ContentType = "application/unknown";
            Response.Flush();
            Response.WriteFile(file.FullName);
            Response.End();
        }
        else
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "jsFilenotexists", "alert('File not exists!');", true);
        }
    }

    /// <summary>
    /// Returns the last two space-separated tokens joined by a space, so "x 10:30:00 AM" gives
    /// "10:30:00 AM". Input with fewer than two tokens throws IndexOutOfRangeException.
    /// </summary>
    protected string ReturnTime(string ExportDt)
    {
        string[] spl;
        spl = ExportDt.Split(' ');
        return spl[spl.Length - 2].ToString() + " " + spl[spl.Length - 1].ToString();
    }

    //save date function
    protected void btnSaveDate_Click(object sender, EventArgs e)
    {
        String key = "";
        int ret = 0;

        for (int i = 0; i < gridSummary.Rows.Count; i++)
        {
            CheckBox chk = (CheckBox)gridSummary.Rows[i].FindControl("chb1");

            if (chk.Checked == true)
            {
                key = gridSummary.Rows[i].Cells[1].Text.Trim();
                int int_ownAccount = Convert.ToInt32(((Label)gridSummary.Rows[i].Cells[3].FindControl("lblOwnAccount")).Text.Trim());

                using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"].ToString()))
                {
                    string query = "";

                    if (gridSummary.Rows[i].Cells[5].Text.Trim() == "POA")
                    {

                        // The batch number, slip number and export date are cleared in the same
                        // statement that sets the new transaction date. A row matched here
                        // therefore leaves the batch and can no longer be found by this export
                        // date.
                        query = "Update trans_demattransactions set DematTransactions_BatchNumber=null , DematTransactions_Slipnumber=null,DematTransactions_BatchExportDate=null,DematTransactions_Date=@NewDate where DematTransactions_ownAccountT=@OwnAccount"
                             + " and left(convert(varchar,DematTransactions_BatchExportDate,121),10)=@ExportDate and  DematTransactions_BatchNumber=@BatchNumber and dbo.fnSplit(replace(DematTransactions_Remarks,' ','-'),'-',1)='POA'";
                    }
                    else if (gridSummary.Rows[i].Cells[5].Text.Trim() == "DDPI")
                    {
                        query = "Update trans_demattransactions set DematTransactions_BatchNumber=null , DematTransactions_Slipnumber=null,DematTransactions_BatchExportDate=null,DematTransactions_Date=@NewDate where DematTransactions_ownAccountT=@OwnAccount"
                             + " and left(convert(varchar,DematTransactions_BatchExportDate,121),10)=@ExportDate and  DematTransactions_BatchNumber=@BatchNumber and dbo.fnSplit(replace(DematTransactions_Remarks,' ','-'),'-',1)='DDPI'";
                    }
                    else
                    {
                        query = "Update trans_demattransactions set DematTransactions_BatchNumber=null , DematTransactions_Slipnumber=null,DematTransactions_BatchExportDate=null,DematTransactions_Date=@NewDate where DematTransactions_ownAccountS=@OwnAccount"
                            + " and left(convert(varchar,DematTransactions_BatchExportDate,121),10)=@ExportDate and  DematTransactions_BatchNumber=@BatchNumber";
                    }
                    SqlCommand cmd = new SqlCommand(query, con);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.AddWithValue("@NewDate", ASPxDtDate.Text.Split('-')[2] + '-' + ASPxDtDate.Text.Split('-')[1] + '-' + ASPxDtDate.Text.Split('-')[0]);
                    cmd.Parameters.AddWithValue("@OwnAccount", int_ownAccount);
                    cmd.Parameters.AddWithValue("@ExportDate", dtexec.Text.Split('-')[2] + '-' + dtexec.Text.Split('-')[1] + '-' + dtexec.Text.Split('-')[0]);
                    cmd.Parameters.AddWithValue("@BatchNumber", key);
                    if (con.State != ConnectionState.Open)
                    {
                        con.Open();
                    }
                    int retcan = cmd.ExecuteNonQuery();
                    ret = ret + retcan;

                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                    if (con.State == ConnectionState.Open)
                    {
                        cmd.Clone();
                    }
                }
            }
        }

        // The grid refreshes only when at least one row changed. HideCanDate is re-registered so
        // the date controls are hidden again after a postback.
        if (ret > 0)
        {


            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "successmsg", "<script>alert('Batch cancelled and date updated successfully.');</script>");
            ClientScript.RegisterStartupScript(typeof(Page), "HidCanDate", "<script>HideCanDate();</script>");
            bind();//refresh the table
        }

        // key is set only inside the checked-row branch, so it stays empty when no row is checked.
        if (key == "")
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "msgselectbatch", "<script>alert('Please select any batch.');</script>");
        }
    }

    protected void lnkDelete_Click(object sender, EventArgs e)
    {

        LinkButton lnkdelete = (LinkButton)sender;
        string Display = "";
        string TransactionsIds = "";

        // Cleared first so ids stored for a batch checked earlier cannot be reused if this check
        // returns no rows.
        ViewState["AllowedIds"] = "";

        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlDataReader Sqldr = null;
            SqlCommand cmd = new SqlCommand("Check_BatchDelete", con);
            // The batch number comes from the clicked link, and the export date is reversed the
            // same way as in bind().
            cmd.Parameters.AddWithValue("@BatchNo", lnkdelete.CommandArgument);
            cmd.Parameters.AddWithValue("@ExportDate", dtexec.Text.Split('-')[2] + '-' + dtexec.Text.Split('-')[1] + '-' + dtexec.Text.Split('-')[0]);
            cmd.CommandType = CommandType.StoredProcedure;

            con.Open();
            Sqldr = cmd.ExecuteReader();

            if (Sqldr.HasRows)
            {
                // Each row overwrites Display and the stored ids, so only the last row returned
                // counts.
                while (Sqldr.Read())
                {
                    Display = Sqldr[0].ToString();
                    TransactionsIds = Convert.ToString(Sqldr[1]);
                    ViewState["AllowedIds"] = TransactionsIds;
                }
            }

            if (!Sqldr.IsClosed)
            {
                Sqldr.Close();
            }

            if (con.State == ConnectionState.Open)
            {
                con.Close();
            }
        }


        // "yes" deletes at once. Otherwise, if ids came back, the client-side DeleteConf() is run;
        // if none came back, deletion is refused.
        if (Display == "yes")
        {
            DeleteBatch();
        }
        else if (Convert.ToString(ViewState["AllowedIds"]) != "")
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "allowJS", "<script>DeleteConf();</script>");
        }
        else
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "notallowedJS", "<script>alert('This Batch cannot be deleted');</script>");

        }
    }

    /// <summary>
    /// Sends the ViewState ids and the session user to the DeleteBatch procedure. Any exception is
    /// caught and shown as an alert; affectedRows then stays 0, so the grid is not refreshed.
    /// </summary>
    protected void DeleteBatch()
    {


        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {

            SqlCommand cmd = new SqlCommand("DeleteBatch", con);
            cmd.Parameters.AddWithValue("@TransactionIds", ViewState["AllowedIds"]);
            // Session["userid"] must be set; if it is null, ToString throws before the try block,
            // so the error alert is not shown.
            cmd.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString());
            cmd.CommandType = CommandType.StoredProcedure;

            int affectedRows = 0;
            try
            {

                con.Open();

                affectedRows = cmd.ExecuteNonQuery();

            }
            catch (System.Exception)
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "errorJS", "<script>alert('This Batch could not be deleted');</script>");
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (con.State == ConnectionState.Open)
                {
                    con.Close();
                }
            }
            // A call that succeeds but affects no rows shows no message.
            if (affectedRows > 0)
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "allowJS1", "<script type='text/javascript' language='javascript'>alert('Successfully deleted');</script>");
                bind();
            }

        }
    }

    /// <summary>
    /// Relies on AllowedIds set by lnkDelete_Click on an earlier postback; if no ids were stored,
    /// the procedure receives an empty string.
    /// </summary>
    protected void btnDelete_Click(object sender, EventArgs e)
    {
        DeleteBatch();
    }
}
