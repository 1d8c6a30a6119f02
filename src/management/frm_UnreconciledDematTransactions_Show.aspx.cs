/*
 * Shows unreconciled demat transactions for the session's exchange segment in two DevExpress
 * grids: customers come from the first result table and products from the second. bindGrid runs
 * the sp_Show_Unreconciled_DematTransactions procedure again on each request. Page_Load binds both
 * grids, and a grid callback changes filter settings and rebinds only the named grid. seg, read
 * from session in Page_Load, feeds the procedure and must be set before bindGrid runs.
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


public partial class management_frm_UnreconciledDematTransactions_Show : System.Web.UI.Page
{
    DataSet ds;
    string seg;
    DBEngine oDBEngine = new DBEngine(string.Empty);
    /// <summary>
    /// Access is checked against the request URL on the first request only, not on postbacks or
    /// callbacks.
    /// </summary>
    protected void Page_PreInit(object sender, EventArgs e)
    {
        if (!IsPostBack)
        {
            String URL = System.Web.HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(URL);
        }
    }
    
    protected void Page_Load(object sender, EventArgs e)
    {
        // The return skips reading the segment and binding, so no query runs without a session
        // user.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SignOff", "<script>SignOff();</script>");
            return;
        }
        seg = System.Web.HttpContext.Current.Session["ExchangeSegmentID"].ToString();
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JS", "<script language='javascript'>pageload();</script>");
        bindGrid("all");
    }
    protected void bindGrid(string type)
    {
        // The connection and adapter are disposed when the using blocks end; the filled tables
        // stay in ds.
        using (SqlConnection con = new SqlConnection(ConfigurationManager.ConnectionStrings["crmConnectionString"].ToString()))
        {
            using (SqlDataAdapter da = new SqlDataAdapter("sp_Show_Unreconciled_DematTransactions", con))
            {
                da.SelectCommand.Parameters.AddWithValue("exchSegId", seg);
                da.SelectCommand.CommandType = CommandType.StoredProcedure;
                con.Open();
                // A CommandTimeout of 0 lets the procedure run with no time limit.
                da.SelectCommand.CommandTimeout = 0;
                ds = new DataSet();
                da.Fill(ds);
            }
        }
        // type picks the grids to bind: "cust", "prod" or "all". Any other value still runs the
        // query but binds nothing.
        if (type == "cust")
        {
            gridCustomer.DataSource = ds.Tables[0];
            gridCustomer.DataBind();
        }
        else if (type == "prod")
        {
            gridProduct.DataSource = ds.Tables[1];
            gridProduct.DataBind();
        }
        else if (type == "all")
        {
            gridCustomer.DataSource = ds.Tables[0];
            gridCustomer.DataBind();
            gridProduct.DataSource = ds.Tables[1];
            gridProduct.DataBind();
        }
    }
    /// <summary>
    /// Callback parameters take the form grid~action: "cust~All" clears the customer filter and
    /// "prod~s" shows the product filter row. A value without '~' makes parameters[1] throw.
    /// Page_Load has already bound both grids, so this binds the named one again after the setting
    /// change.
    /// </summary>
    protected void grid_CustomCallback(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewCustomCallbackEventArgs e)
    {
        string[] parameters = e.Parameters.Split('~');
        if (parameters[0] == "cust")
        {
            if (parameters[1] == "s")
            {
                gridCustomer.Settings.ShowFilterRow = true;
            }
            else if (parameters[1] == "All")
            {
                gridCustomer.FilterExpression = string.Empty;
            }
        }
        else if (parameters[0] == "prod")
        {
            if (parameters[1] == "s")
            {
                gridProduct.Settings.ShowFilterRow = true;
            }
            else if (parameters[1] == "All")
            {
                gridProduct.FilterExpression = string.Empty;
            }
        }
        bindGrid(parameters[0]);
    }
}
