/*
 * Runs on each page load: when the session has no user id it registers a client-side SignOff()
 * call, and when an id arrives in the query string it stores it in session and looks up that
 * client's beneficiary account number in master_cdslclients to keep as KeyVal_InternalID.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

public partial class management_CdslClient_general : System.Web.UI.Page
{
    DBEngine odbEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);

    protected void Page_Load(object sender, EventArgs e)
    {
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }

        if (Request.QueryString["id"] != null)
        {
            Session["CdslClients_BOID"] = Request.QueryString["id"].ToString();

            // Single quotes in the id are doubled because the value is placed inside a quoted SQL
            // literal in the filter string.
            string[,] BenAccountNumber = odbEngine.GetFieldValue("master_cdslclients", "cdslclients_BenAccountNumber"," cdslclients_boid='" + Request.QueryString["id"].ToString().Replace("'", "''") +"'", 1);
            // KeyVal_InternalID is only overwritten when the first cell is not "n", so otherwise
            // any earlier session value survives.
            if(BenAccountNumber[0, 0]!="n")
            {
                Session["KeyVal_InternalID"] = BenAccountNumber[0, 0];
            }
        }
    }
}
