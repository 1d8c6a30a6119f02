/*
 * On every load, registers a startup script that calls the client-side height() function; the page
 * does no server-side data work.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

public partial class management_frm_WelcomeLetter : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "height", "<script language='Javascript'>height();</script>");
    }
}
