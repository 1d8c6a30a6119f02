/*
 * Edits one interexchange arbitrage rate row in Trans_IntArbRates from a popup page. The id query
 * value picks the mode: "Add" means a new row, and any other value is the id of the row to edit.
 * On the first request Page_Load either fills the controls from the stored row through filldata or
 * sets all three dates to the date from GenericMethod.GetDate. On every request it wires the asset
 * and exchange text boxes to the client ajax lookup. On save, btnYes_Click reads the chosen ids
 * from the hidden text boxes, runs the duplicate check in isRecordExists, then inserts or updates
 * and reports back through registered client scripts.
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

public partial class Management_ArbitrageRates_Int : System.Web.UI.Page
{

    /// <summary>
    /// Holds the raw id query string value. It is set in Page_Load on every request, so click
    /// handlers, which run after Load, see the current value; "Add" marks a new record.
    /// </summary>
    string id;

    /// <summary>
    /// Runs before Load and can already use Gm, because field initializers at the end of the class
    /// run before any page event. Passes the Modify call kind with a single authority entry, the
    /// text "null".
    /// </summary>
    protected void Page_preinit(object sender, EventArgs e)
    {
        string[] strPageAuthorities = { "null" };
        Gm.PageInitializer(GenericMethod.WhichCall.Modify, strPageAuthorities);
    }


    #region Function

    /// <summary>
    /// Doubles each single quote so a value can sit between single quotes in a SQL literal, for
    /// example O'Neil becomes O''Neil. A null input is returned as null, and string concatenation
    /// turns that into empty text.
    /// </summary>
    static string SqlSafe(string value)
    {
        return value == null ? value : value.Replace("'", "''");
    }

    private static string JsEncode(string value)
    {
        if (value == null) return string.Empty;
        System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
        foreach (char c in value)
        {
            if (c < 128 && char.IsLetterOrDigit(c)) sb.Append(c);
            else sb.Append("\\u").Append(((int)c).ToString("x4"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Loads the row named by id and copies it into the form. It expects id to match a row, because
    /// every read goes through dt.Rows[0]. Exchange and asset columns hold ids, so each is looked
    /// up again to get the display text for the visible box and the id for its hidden twin, which
    /// btnYes_Click reads on save.
    /// </summary>
    void filldata()
    {
        DataTable dt = oDBEngine.GetDataTable(@"
        Select
        IntArbRates_ID,
        IntArbRates_Date,
        IntArbRates_AssetID,
        IntArbRates_ExchangeFrom,
        IntArbRates_ExchangeTo,
        IntArbRates_ExpiryFrom,
        IntArbRates_ExpiryTo,
        IntArbRates_Rate,
        IntArbRates_HChrg,
        IntArbRates_Prm,
        IntArbRates_FPrm,
        IntArbRates_ExchangeSegmentID
        from Trans_IntArbRates
        Where IntArbRates_id='" + SqlSafe(id) + "'");      


        // [0,0] holds the trimmed exchange short name and [0,1] the Exchange_id, in the order of
        // the requested column list.
        string[,] exch = oDBEngine.GetFieldValue("Master_Exchange", "isnull(rtrim(Exchange_shortname),''),Exchange_id", "Exchange_id='" + dt.Rows[0]["IntArbRates_ExchangeFrom"].ToString() + "'", 2);
         txtexchangefrom.Text = exch[0, 0].ToString().Trim();
         txtexchangefrom_hidden.Text = exch[0, 1].ToString().Trim();
         string[,] exch1 = oDBEngine.GetFieldValue("Master_Exchange", "isnull(rtrim(Exchange_shortname),''),Exchange_id", "Exchange_id='" + dt.Rows[0]["IntArbRates_ExchangeTo"].ToString() + "'", 2);
         txtexchangeto.Text = exch1[0, 0].ToString().Trim();
         txtexchangeto_hidden.Text = exch1[0, 1].ToString().Trim();

        // Display text is the product name followed by its short name in brackets, so name Gold
        // and short name GLD give "Gold [GLD]". isnull turns a missing part into empty text, so
        // one null column does not blank the whole value.
        string[,] security = oDBEngine.GetFieldValue("Master_Products", "isnull(rtrim(Products_Name),'')+' ['+isnull(rtrim(Products_ShortName),'')+']',Products_ID", "Products_ID='" + dt.Rows[0]["IntArbRates_AssetID"].ToString() + "'", 2);
        txtasset.Text = security[0, 0].ToString().Trim();
        txtasset_hidden.Text = security[0, 1].ToString().Trim();

        // Convert.ToDateTime throws on a DBNull column, so all three dates must be stored for the
        // row to open.
        dtDate.Date = Convert.ToDateTime(dt.Rows[0]["IntArbRates_Date"]);
        dtExFrom.Date = Convert.ToDateTime(dt.Rows[0]["IntArbRates_ExpiryFrom"]);
        dtExTo.Date = Convert.ToDateTime(dt.Rows[0]["IntArbRates_ExpiryTo"]);


        // Convert.ToString turns a DBNull amount into an empty string, so a missing amount shows
        // as a blank box.
        txtRate.Text = Convert.ToString(dt.Rows[0]["IntArbRates_Rate"]);
        txtHChrg.Text = Convert.ToString(dt.Rows[0]["IntArbRates_HChrg"]);
        txtPrm.Text = Convert.ToString(dt.Rows[0]["IntArbRates_Prm"]);
        txtFPrm.Text = Convert.ToString(dt.Rows[0]["IntArbRates_FPrm"]);
    }

    #endregion

    protected void Page_Load(object sender, EventArgs e)
    {
        // Without a user id in session only the client SignOff script is registered; the rest of
        // the method still runs.
        if (System.Web.HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
        }
        // The page must be opened with an id query value; if it is missing, calling ToString on
        // null throws.
        id = Request.QueryString["id"].ToString();

        // Filling only on the first request keeps the user's edits on postback; otherwise the
        // stored row would overwrite them before btnYes_Click reads the boxes.
        if (!IsPostBack)
        {
            if (id != "Add")
            {
                filldata();
            
            }
            else
            {               
                // In add mode all three dates start at the same value returned by GetDate.
                GenericMethod g = new GenericMethod();
                DateTime da=g.GetDate();
                dtDate.Date =da;
                dtExFrom.Date =da;
                dtExTo.Date=da;
            }
        }
        // Handlers are attached on every request. The text from GetUnderLyingAssets, built for the
        // session's segment, goes between single quotes as the last CallAjax argument, and the
        // exchange lists below are passed the same way. A missing ExchangeSegmentID converts to 0.
        txtasset.Attributes.Add("onkeyup", "CallAjax(this,'GenericAjaxList',event,'" + Gm.GetUnderLyingAssets("A", Convert.ToInt32(System.Web.HttpContext.Current.Session["ExchangeSegmentID"]))+ "')");
        txtexchangefrom.Attributes.Add("onkeyup", "CallAjax(this,'GenericAjaxList',event,'" + Gm.GetExchangesDetail() + "')");
        txtexchangeto.Attributes.Add("onkeyup", "CallAjax(this,'GenericAjaxList',event,'" + Gm.GetExchangesDetail() + "')");
    }

    #region Insert & Update

    /// <summary>
    /// Looks for a row with the same date, asset, segment, exchange pair and expiry range. It
    /// returns 2 when one exists and 1 when none does. In edit mode the row being edited is left
    /// out, so saving it unchanged does not match itself. The asset id is the part of
    /// txtasset_hidden before the first '~', so "57~X" gives 57.
    /// </summary>
    int isRecordExists(string exchangeFrom,string exchangeTo)
    {
        string result="";
        string whr = "IntArbRates_Date='" + dtDate.Date + @"'
                and IntArbRates_AssetID='" + SqlSafe(txtasset_hidden.Text.Split('~')[0]) + @"'
                and IntArbRates_ExchangeSegmentID='" + Session["ExchangeSegmentID"].ToString() + @"'
                and IntArbRates_ExchangeFrom='" + SqlSafe(exchangeFrom) + @"'
                and IntArbRates_ExchangeTo='" + SqlSafe(exchangeTo) + @"'
                and IntArbRates_ExpiryFrom='" + dtExFrom.Date + @"'
                and IntArbRates_ExpiryTo='" + dtExTo.Date + "'";
        if (id != "Add")
        {
            whr = whr + " and IntArbRates_Id<>'" + SqlSafe(id) + "'";

        }
        // Selects the constant 1; any text other than "n" from GetFieldValue counts as a match.
        result = oDBEngine.GetFieldValue("Trans_IntArbRates", "1", whr, 1)[0, 0].ToString();
        if (result != "n") return 2;
        return 1;
    }
    int isRecordExists(string exchange,object expDate, int updateID )
    {
        string result = "";       
        string whr ="IntArbRates_AssetID='" + SqlSafe(txtasset_hidden.Text.Split('~')[0]) + @"'
                and IntArbRates_ExchangeSegmentID='" + Session["ExchangeSegmentID"].ToString() + @"'
                // and IntArbRates_ExchangeID='" + SqlSafe(exchange) + @"'
                and IntArbRates_ID !='" + updateID + "'";
        result = oDBEngine.GetFieldValue("Trans_IntArbRates", "IntArbRates_ID", whr, 1)[0, 0].ToString();
        if (result != "n") return 2;        
        return 1;
    }
    /// <summary>
    /// Inserts a new row using the exchange ids passed in by btnYes_Click and the asset id before
    /// '~' in txtasset_hidden. It stamps the creation time from oDBEngine.GetDate, the session
    /// UserId and the segment id, and returns the count that btnYes_Click tests with &gt; 0.
    /// </summary>
    int InsertValue(string exchangefrom,string exchangeto)
    {
      return  oDBEngine.InsurtFieldValue("Trans_IntArbRates",@"IntArbRates_Date,
                        IntArbRates_AssetID,
                        IntArbRates_ExchangeFrom,
                        IntArbRates_ExchangeTo,
                        IntArbRates_ExpiryFrom,
                        IntArbRates_ExpiryTo,
                        IntArbRates_Rate,
                        IntArbRates_HChrg,
                        IntArbRates_Prm,
                        IntArbRates_FPrm,
                        IntArbRates_CreateTime,
                        IntArbRates_CreateUser,
                        IntArbRates_ExchangeSegmentID"
          , "'" + dtDate .Value+ "','" + SqlSafe(txtasset_hidden.Text.Split('~')[0]) + "','" + SqlSafe(exchangefrom) + "','" + SqlSafe(exchangeto) + "','" + dtExFrom.Value + "','" + dtExTo.Value + "','" + SqlSafe(txtRate.Text) + "','" + SqlSafe(txtHChrg.Text) + "','" + SqlSafe(txtPrm.Text) + "','" + SqlSafe(txtFPrm.Text) + "','" +oDBEngine.GetDate()  + "','" + Convert.ToString(Session["UserId"]) + "','" + Convert.ToInt32(System.Web.HttpContext.Current.Session["ExchangeSegmentID"]) + "'");
    }
    /// <summary>
    /// Changes only the rate of the row with the given id and returns the count from SetFieldValue.
    /// </summary>
    int UpdateValue(string id)
    {
        return  oDBEngine.SetFieldValue("Trans_IntArbRates", "IntArbRates_Rate='" + SqlSafe(txtRate.Text) + "'", "IntArbRates_ID='" + SqlSafe(id) + "'");            
    }

    #endregion

    #region Button Event

    /// <summary>
    /// Saves the form: it derives the ids, checks that all three lookups resolved, then branches on
    /// id for add or edit. Each outcome registers one alert under this.UniqueID. Success also
    /// registers a script under the key JScript that refreshes the opener's grid and closes the
    /// window.
    /// </summary>
    protected void btnYes_Click(object sender, EventArgs e)
    {
        int insert = 0;
        int update = 0;
        int alert = 0;
        string msg = "";
        string alrt = "";
        string exchangefrom = "";
        string exchangeto = "";
        // A hidden value may carry extra text after '~', and only the leading part is the id, so
        // "12~X" gives 12 while a plain "12" is kept whole.
        if (txtexchangefrom_hidden.Text.Contains("~"))
            exchangefrom = txtexchangefrom_hidden.Text.Split('~')[0];
        else
            exchangefrom = txtexchangefrom_hidden.Text;
        if (txtexchangeto_hidden.Text.Contains("~"))
            exchangeto = txtexchangeto_hidden.Text.Split('~')[0];
        else
            exchangeto = txtexchangeto_hidden.Text;

        // All three hidden boxes must be non-empty and must not hold the text "No Record Found".
        // This check uses the raw hidden values, before the '~' split.
        if ((txtasset_hidden.Text != "No Record Found") && (txtexchangefrom_hidden.Text != "No Record Found") && (txtexchangeto_hidden.Text != "No Record Found") && (txtasset_hidden.Text.Length > 0) && (txtexchangefrom_hidden.Text.Length > 0) && (txtexchangeto_hidden.Text.Length > 0))
        {                         

            // In add mode id is the text "Add", so the JsEncode(id) passed to PopulateGrid below
            // is Add rather than a row id.
            if (id == "Add")
            {                
                alert = isRecordExists(exchangefrom,exchangeto);
                if (alert == 1)
                {
                    // The grid refresh script and the success alert are both registered only when
                    // the insert count is positive.
                    insert = InsertValue(exchangefrom, exchangeto);
                    string ID = JsEncode(id);
                    msg = "<script language='javascript'>window.opener.PopulateGrid('" + ID + "');window.close();</script>";
                    if (insert > 0)
                        this.ClientScript.RegisterStartupScript(this.GetType(), "JScript", msg);
                    if (insert > 0)
                    {
                        alrt = "alert('Successfully Saved'); parent.editwin.close();";
                        ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                    }

                    else
                    {
                        alrt = "alert('Something went wrong.Pleas Try Again !');";
                        ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                    }
                }
                else if (alert == 3)
                {
                    update = UpdateValue(id);
                    if (update > 0)
                    {
                        insert = InsertValue(exchangefrom, exchangeto);
                        string ID = JsEncode(id);
                        msg = "<script language='javascript'>window.opener.PopulateGrid('" + ID + "');window.close();</script>";
                        if (insert > 0)
                            this.ClientScript.RegisterStartupScript(this.GetType(), "JScript", msg);
                        if (insert > 0)
                        {
                            alrt = "alert('Successfully Saved'); parent.editwin.close();";
                            ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                            
                        }
                        else
                        {
                            alrt = "alert('Something went wrong.Pleas Try Again !');";
                            ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                        }
                    }
                }

                else
                {
                    // A check result of 2 means a matching row already exists, so nothing is
                    // saved.
                    alrt = "alert('Data Can not Save. Asset Already Exist!!!');";
                    ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                }

            }
            else
            {               
                int updated = 0;
                // In edit mode the duplicate check leaves out this row's own id, so only a
                // different row with the same key values blocks the save.
                alert = isRecordExists(exchangefrom,exchangeto);              

                if (alert == 1)
                {                    
                    // Rewrites every editable column of the row but leaves its creation time,
                    // creating user and segment as they were.
                    updated = oDBEngine.SetFieldValue("Trans_IntArbRates", "IntArbRates_Date='" + dtDate.Value + "',IntArbRates_AssetID='" + SqlSafe(txtasset_hidden.Text.Split('~')[0]) + "',IntArbRates_ExchangeFrom='" + SqlSafe(exchangefrom) + "',IntArbRates_ExchangeTo='" + SqlSafe(exchangeto) + "',IntArbRates_ExpiryFrom='" + dtExFrom.Value + "',IntArbRates_ExpiryTo='" + dtExTo.Value + "',IntArbRates_Rate='" + SqlSafe(txtRate.Text) + "',IntArbRates_HChrg='" + SqlSafe(txtHChrg.Text) + "',IntArbRates_Prm='" + SqlSafe(txtPrm.Text) + "',IntArbRates_FPrm='" + SqlSafe(txtFPrm.Text) + "'", "IntArbRates_ID='" + SqlSafe(id) + "'");
                    string ID = JsEncode(id);
                    msg = "<script language='javascript'>window.opener.PopulateGrid('" + ID + "');window.close();</script>";
                    if (updated > 0)
                        this.ClientScript.RegisterStartupScript(this.GetType(), "JScript", msg);
                    if (updated > 0)
                    {
                        alrt = "alert('Successfully Saved'); parent.editwin.close();";
                        ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                    }
                    else
                    {
                        alrt = "alert('Something went wrong.Pleas Try Again !');";
                        ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                    }
                }
                else
                {
                    // A different row already has the same key values, so the edit is not written.
                    alrt = "alert('Record Already Exist. !');";
                    ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, alrt, true);
                }
            
            }
        }

        else
        {
            // Reached when a lookup box is empty or shows "No Record Found"; nothing is written.
            msg = "alert('Please Enter Valid Data. Any Input value is wrong please reenter it and save.');";
            ScriptManager.RegisterStartupScript(this, typeof(Page), this.UniqueID, msg, true);
        }
       
    }

    protected void btnNo_Click(object sender, EventArgs e)
    {
        // Closes the edit window without touching the database.
        this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript4", "<script>parent.editwin.close();</script>");
    }

    #endregion
    /// <summary>
    /// The connection comes from the DBConnectionDefault app setting. filldata, isRecordExists,
    /// InsertValue, UpdateValue and the edit branch of btnYes_Click all go through this instance.
    /// </summary>
    private DBEngine oDBEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);
    GenericMethod Gm = new GenericMethod();
    
}
