/*
 * Handles upload of trade files. The posted file is saved once under the SaveCSV folder and copied
 * once under the SaveCSVsql folder. The dropdown value then picks one stored procedure, which
 * imports the copy by its path. Every database call goes through SQLProcedures using three
 * parallel page-level arrays (name, type, value), which ClearArray resets before each call is
 * built, so one call must be complete before another method refills them. After an import,
 * ShowSummary renders tables of clients, settlements and obligations, and InsertProduct looks for
 * trades that lack a product id; if any exist, a Yes/No row is shown. Yes filters security.txt,
 * bulk loads the result and upserts each product through FetchDataTxt.
 */
using System;
using System.IO;
using System.Data;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class management_Tradesiframe : System.Web.UI.Page
{
    /// <summary>
    /// TableName names the staging table passed to the bulk-load procedures. securityLine holds the
    /// current line while btnYes_Click scans security.txt. OutPut is filled by reference by each
    /// SelectProcedureArrDS call and decides whether an import ended in a message instead of data.
    /// </summary>
    string TableName, securityLine, OutPut;
    /// <summary>
    /// Second FileInfo over the web-side upload. For dropdown value 1 it is the source that is read
    /// before the newline-terminated copy is written.
    /// </summary>
    FileInfo FFIXCSV;
    /// <summary>
    /// Points at security.txt under the SaveCSVsql folder. It is set at the start of btnYes_Click
    /// and read line by line there.
    /// </summary>
    FileInfo securitytxt;
    /// <summary>
    /// Physical path where the posted file is first saved. Because it is a field, the catch block
    /// in BtnSave_Click can still delete the file after a failure.
    /// </summary>
    string UploadPath;
    /// <summary>
    /// Receives the result of GetFieldValue for the value 2 and 3 imports; only cell [0, 0] is ever
    /// read.
    /// </summary>
    string[,] strdate;



    /// <summary>
    /// Shared parameter slots for SQLProcedures calls: index i of the three arrays together
    /// describes one parameter. Each array has twenty slots, and this page fills at most indices 0
    /// to 14 (in FetchDataTxt). Each method that calls a procedure starts with ClearArray and then
    /// refills the slots. So a method that fills them must make its call before it invokes another
    /// method that does the same.
    /// </summary>
    public string[] InputName = new string[20];
    public string[] InputType = new string[20];
    public string[] InputValue = new string[20];

    /// <summary>
    /// Second set of parameter slots, used only by GetCompanyIdTxt. That method runs while
    /// FetchDataTxt has the main arrays half filled, so using the main arrays there would wipe the
    /// slots already set.
    /// </summary>
    public string[] InputName1 = new string[20];
    public string[] InputType1 = new string[20];
    public string[] InputValue1 = new string[20];

    /// <summary>
    /// Reused by BulkImportPID for the path of the filtered security file.
    /// </summary>
    string path = "";
    /// <summary>
    /// dt1 holds the trades found without a product id for the current segment and trade date;
    /// InsertProduct and btnYes_Click each reload it. dt keeps the last table returned by
    /// UpdateNsdlTrade.
    /// </summary>
    DataTable dt1 = new DataTable();
    DataTable dt = new DataTable();
    DBEngine oDBEngine = new DBEngine(string.Empty);
    /// <summary>
    /// Trade date of the last import, taken from the database result or the staging table. It is
    /// passed on to InsertProduct and ShowSummary.
    /// </summary>
    string stringdate = "";
    /// <summary>
    /// DataSet returned by the import procedure. The code below reads table 0 as unknown clients or
    /// duplicate settlement numbers, table 1 as the per-settlement summary and table 2 for its
    /// TradeDate column.
    /// </summary>
    DataSet ds = new DataSet();
    /// <summary>
    /// Formats the buy, sell and net obligation amounts in the summary table.
    /// </summary>
    Converter oconverter = new Converter();


    protected void Page_Load(object sender, EventArgs e)
    {
        // Only on the first request, not on postbacks: register a startup call to the page's
        // height() script and keep the Yes/No confirmation row hidden with an empty label.
        if (!IsPostBack)
        {
            ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct", "height();", true);
            lblYesNo.Text = "";
            trYesNo.Style["display"] = "none";
        }
    }

    /// <summary>
    /// Imports one uploaded trade file from start to end. It saves the upload, makes the copy used
    /// by the database, checks the path, runs the block for the selected dropdown value and then
    /// deletes both copies. Each block tests a different value, so at most one block runs. If the
    /// value matches no block, or Session["userid"] is null, every block is skipped, and the files
    /// are removed without any message. Any exception, such as an unparseable date or a missing
    /// result table, lands in the catch, which shows the message and also removes both files.
    /// </summary>
    protected void BtnSave_Click(object sender, EventArgs e)
    {
        // Declared outside the try so the catch can delete this copy too. It stays null if the
        // failure happens before it is assigned, and File.Exists returns false for null.
        string saveFilePath = null;
        try
        {
            string path = Path.GetFullPath(OFDSelectFile.PostedFile.FileName);
            // Only the name part of the client-side path is kept, so both copies are created under
            // the configured folders with the user's file name.
            string postedFileName = Path.GetFileName(OFDSelectFile.PostedFile.FileName);
            // The HTML-encoded name is used only in the status messages; the raw name is used to
            // build the paths.
            string fileName = HttpUtility.HtmlEncode(postedFileName);
            // The SaveCSV setting is joined by plain concatenation, so it must end with a
            // separator. MapPath then turns the virtual path into a physical one.
            UploadPath = Server.MapPath(ConfigurationManager.AppSettings["SaveCSV"].ToString() + postedFileName);

            OFDSelectFile.PostedFile.SaveAs(UploadPath);


            FileInfo securitycsv = new FileInfo(UploadPath);
            // saveFilePath is the copy whose path is handed to the import procedures. Path.Combine
            // works whether or not the SaveCSVsql setting ends with a separator.
            saveFilePath = Path.Combine(ConfigurationManager.AppSettings["SaveCSVsql"], postedFileName);


            FFIXCSV = new FileInfo(UploadPath);

            // Value 1 gets a copy with one newline character appended after the whole text. Every
            // other value gets a byte-for-byte copy that overwrites any earlier file of the same
            // name.
            if (ddlFileList.SelectedValue == "1")
            {
                string filedata;
                using (StreamReader r = new StreamReader(FFIXCSV.ToString()))
                {
                    filedata = r.ReadToEnd();
                    filedata = filedata + '\n';
                }

                // Creating the writer replaces any file already at saveFilePath, and Close flushes
                // the text to disk.
                StreamWriter w = new StreamWriter(saveFilePath);
                w.Write(filedata);
                w.Close();
            }
            else
            {
                File.Copy(UploadPath, saveFilePath, true);
            }


            // IsValidFile looks only at the length of the saved file's full path. On false it sets
            // the status text and nothing below runs, including the deletions at the end of this
            // block.
            if (IsValidFile(securitycsv))
            {
                ExportCSV.Classes.ClsSQLCSV cscsv = new ExportCSV.Classes.ClsSQLCSV();



                // A separate DBEngine on the DBConnectionDefault connection. It is used only to
                // read back the staged entry date for values 2 and 3.
                DBEngine dbEngine = new DBEngine(ConfigurationSettings.AppSettings["DBConnectionDefault"]);


                // Values 2 and 3 first bulk load the file into TempTableTrade. They then read the
                // first Trd_EntryDate found there and keep its first 11 characters as the trade
                // date. If that text is shorter than 11 characters, Substring throws and the catch
                // reports it.
                if (ddlFileList.SelectedValue == "3" || ddlFileList.SelectedValue == "2")
                {
                    TableName = "TempTableTrade";
                    ClearArray();
                    InputName[0] = "FilePath";
                    InputName[1] = "TempTableName";

                    InputType[0] = "V";
                    InputType[1] = "V";

                    InputValue[0] = saveFilePath.ToString().Trim();
                    InputValue[1] = TableName.ToString().Trim();

                    // CsvBulkImportTrade receives the database-side path and the staging table
                    // name; its return value is not used.
                    SQLProcedures.SelectProcedureArr("CsvBulkImportTrade", InputName, InputType, InputValue);
                    strdate = dbEngine.GetFieldValue("TempTableTrade", "Top(1) Trd_EntryDate", null, 1);
                    stringdate = strdate[0, 0].ToString();
                    stringdate = stringdate.Substring(0, 11);

                    // Nothing is imported when the session has no user id; both files are still
                    // removed further down.
                    if (Session["userid"] != null)
                    {


                        ClearArray();

                        string exchangeSegmentID = Session["userlastsegment"].ToString();


                        // These blocks send five parameters and no FilePath, because the file's
                        // rows were already loaded into TempTableTrade above.
                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "ExchangeTrades_CompanyID";
                        InputName[3] = "LckTradeDate";
                        InputName[4] = "ExpireDate";

                        InputType[0] = "I";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "D";
                        InputType[4] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        // Without LCKTRADE in session, the literal date in the else branch is
                        // sent. Otherwise the session value is parsed by Convert.ToDateTime and
                        // reformatted as yyyy-MM-dd. ExpireDate has no fallback: a missing value
                        // converts to DateTime.MinValue before formatting.
                        if (Session["LCKTRADE"] != null)
                        { InputValue[3] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd"); }
                        else
                        {
                            InputValue[3] = "1900-01-01";
                        }

                        InputValue[4] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");


                        // The call fills OutPut through its ref argument. A non-empty value is
                        // shown as the result, and the returned tables are then ignored.
                        ds = SQLProcedures.SelectProcedureArrDS("SP_INSUP_Trade", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            // A first column named Settlements_Number marks the
                            // duplicate-settlement result. Only in the other case is the import
                            // reported as done and InsertProduct run. ShowSummary runs in both
                            // cases and renders whichever shape came back.
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                // On this route the trade date is the trimmed entry date read from
                                // the staging table, not table 2 of the result.
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);
                        }
                    }


                }

                // Value 1 passes the newline-terminated copy by path to its own procedure. From
                // here on, the blocks share a six-slot layout: user, segment, file path, company,
                // lock date and expiry date. This block sends the user id with type I; the later
                // blocks send it with type V.
                if (ddlFileList.SelectedValue == "1")
                {


                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "I";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        // The path sent is saveFilePath, the copy made above, not the web-side
                        // UploadPath.
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        // Same lock-date rule as before: the session value reformatted as
                        // yyyy-MM-dd if present, otherwise the literal date below.
                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";
                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        // The result must hold at least three tables with a row in the third,
                        // because TradeDate is read from table 2. If it does not, the indexing
                        // throws and the catch shows the error.
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_CSV", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                // Overwrites stringdate so that InsertProduct and ShowSummary both
                                // use the date the procedure returned.
                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            // When table 1 has rows, ShowSummary resets the status text and calls
                            // InsertProduct again. So any missing-product warning on screen comes
                            // from that second call.
                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Value 4 repeats the value 1 steps with its own procedure and with the user id
                // typed V. The result handling and the date source are unchanged.
                if (ddlFileList.SelectedValue == "4")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";


                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";
                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_Neat", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Value 25 uses the same six-slot layout and result handling as the block above;
                // only the procedure name differs. ddlFileList_SelectedIndexChanged has no
                // file-name hint for this value.
                if (ddlFileList.SelectedValue == "25")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";


                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";
                        }
                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_Other", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Value 24 sends the same parameters to its own procedure, and TradeDate from
                // table 2 again drives the product check.
                if (ddlFileList.SelectedValue == "24")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";
                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_NSETrades_WinTrade", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }



                // Value 21's file-name hint in ddlFileList_SelectedIndexChanged describes a .txt
                // file. It is imported through the same path-based route as the other text
                // formats.
                if (ddlFileList.SelectedValue == "21")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";


                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_Influx", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }




                // ////////////////////////// ATIN File For NSECM ///////////////////////////


                if (ddlFileList.SelectedValue == "22")
                {

                    // Value 22 follows the shared pattern. If the session lacks usersegid or
                    // LastCompany, ToString throws before the procedure is called.
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Tradeimport_NseCMAtin", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // ////////////////////////// Blitz File For NSECM ///////////////////////////


                if (ddlFileList.SelectedValue == "23")
                {

                    // Value 23 follows the shared pattern with its own procedure and has no
                    // file-name hint in the dropdown handler.
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Tradeimport_NseCMBLITZ", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // ////////////////////////// Odin DEF File For NSECM ///////////////////////////


                if (ddlFileList.SelectedValue == "11")
                {

                    // Value 11 follows the shared pattern. A message in OutPut stops it before any
                    // summary or product check.
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_OdinDEF", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }




                // Value 19 is the format whose hint reads mmDDTRD.txt. Its parameters and result
                // handling match the other path-based blocks.
                if (ddlFileList.SelectedValue == "19")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";


                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_JMTxt", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }



                // Value 15's hint names an OFS_TRD text file. The six-slot parameters and the
                // handling of the three result tables are the same as above.
                if (ddlFileList.SelectedValue == "15")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();
                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_OFS", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Value 20 imports through its own procedure with the shared parameters. Its hint
                // pattern includes a scrip symbol and a date.
                if (ddlFileList.SelectedValue == "20")
                {

                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();
                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }
                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_BB", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Value 13's hint describes a trade modification file, but the code path matches
                // the imports: success message, product check on TableDate's row, then the
                // summary.
                if (ddlFileList.SelectedValue == "13")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Update_NSETrades", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Value 12 shows the same file-name hint as value 3. It is imported by path
                // through its own procedure, not through the staging-table route used for values 2
                // and 3.
                if (ddlFileList.SelectedValue == "12")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_OldTXT", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }

                // Value 16 follows the shared pattern with its own procedure.
                if (ddlFileList.SelectedValue == "16")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_FTPT", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }

                // SS
                if (ddlFileList.SelectedValue == "17")
                {
                    // Value 17 follows the shared pattern; the text after the Settlements_Number
                    // check is identical.
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";
                        }


                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_SS", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                //MOSL NSE
                if (ddlFileList.SelectedValue == "18")
                {
                    // Value 18's hint describes a .csv file. The file is copied unchanged, because
                    // only value 1 gets the extra newline.
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("Import_TradeNSECM_MOSL", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {
                                importstatus.Text = "File " + fileName + "Successfully Uploaded";

                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();
                                InsertProduct(stringdate);
                            }

                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // ODIN Txt Import - But with Check - if data already Imported then Modified..
                if (ddlFileList.SelectedValue == "5")
                {


                    // Value 5 puts a Module parameter set to InsertTradeData in slot 0, which
                    // moves every other parameter up by one. The same seven slots are reused
                    // without clearing for the check call and for the two calls chosen after it.
                    if (Session["userid"] != null)
                    {
                        ClearArray();



                        InputName[0] = "Module";
                        InputName[1] = "ModifyUser";
                        InputName[2] = "ExcSegmt";
                        InputName[3] = "FilePath";
                        InputName[4] = "ExchangeTrades_CompanyID";
                        InputName[5] = "LckTradeDate";
                        InputName[6] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "V";
                        InputType[2] = "I";
                        InputType[3] = "V";
                        InputType[4] = "C";
                        InputType[5] = "D";
                        InputType[6] = "D";

                        InputValue[0] = "InsertTradeData";
                        InputValue[1] = Session["userid"].ToString();
                        InputValue[2] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[3] = saveFilePath.ToString().Trim();
                        InputValue[4] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[5] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[5] = "1900-01-01";

                        }

                        InputValue[6] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");


                        ds = SQLProcedures.SelectProcedureArrDS("SP_INSUP_TradeODINCHECK", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            // The first cell of the check result is compared as text, so an
                            // integer 0 gives "0" and selects the plain insert branch. Any other
                            // value selects the modify branch.
                            if (ds.Tables[0].Rows[0][0].ToString() != "0")
                            {
                                SQLProcedures.SelectProcedureArr("SP_INSUP_TradeODINMODIFIED", InputName, InputType, InputValue);


                                DataTable odinmodified = (DataTable)SQLProcedures.SelectProcedureArr("SP_INSUP_TradeODINMODIFIEDDATE", InputName, InputType, InputValue);


                                // Each date procedure returns a single cell, which is read as the
                                // trade date for the product check.
                                stringdate = odinmodified.Rows[0][0].ToString();
                            }

                            else
                            {

                                SQLProcedures.SelectProcedureArr("SP_INSUP_TradeODIN", InputName, InputType, InputValue);


                                DataTable odin = (DataTable)SQLProcedures.SelectProcedureArr("SP_INSUP_TradeODINDATE", InputName, InputType, InputValue);

                                stringdate = odin.Rows[0][0].ToString();

                            }




                            // This route does not call ShowSummary. UpdateNsdlTrade clears and
                            // refills the arrays, so it must run after the procedure calls above,
                            // which still need their slots.
                            importstatus.Text = "File " + fileName + "Successfully Uploaded";



                            UpdateNsdlTrade();

                            InsertProduct(stringdate);



                        }
                    }
                }


                // Value 6 uses the shared six-slot pattern, including the Settlements_Number check
                // before the product check.
                if (ddlFileList.SelectedValue == "6")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("SP_INSUP_TradeNOW", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
                            {

                                importstatus.Text = "File " + fileName + "Successfully Uploaded";
                                stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();

                                InsertProduct(stringdate);


                            }
                            ShowSummary(ds, fileName, stringdate);

                        }
                    }
                }


                // Values 7, 9 and 10 share one procedure and skip the Settlements_Number check.
                // Whenever OutPut is empty, success is reported, table 2 is read and ShowSummary
                // runs.
                if (ddlFileList.SelectedValue == "7" || ddlFileList.SelectedValue == "9" || ddlFileList.SelectedValue == "10")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "ModifyUser";
                        InputName[1] = "ExcSegmt";
                        InputName[2] = "FilePath";
                        InputName[3] = "ExchangeTrades_CompanyID";
                        InputName[4] = "LckTradeDate";
                        InputName[5] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "I";
                        InputType[2] = "V";
                        InputType[3] = "C";
                        InputType[4] = "D";
                        InputType[5] = "D";

                        InputValue[0] = Session["userid"].ToString();
                        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[2] = saveFilePath.ToString().Trim();
                        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[4] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[4] = "1900-01-01";

                        }

                        InputValue[5] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("SP_INSUP_TradeGreek", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {


                            importstatus.Text = "File " + fileName + "Successfully Uploaded";
                            stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();

                            InsertProduct(stringdate);

                            ShowSummary(ds, fileName, stringdate);
                        }
                    }
                }


                // Value 8 uses the seven-slot layout of value 5. The trade date comes from a
                // separate date procedure instead of the result DataSet, and there is no summary.
                if (ddlFileList.SelectedValue == "8")
                {


                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[0] = "Module";
                        InputName[1] = "ModifyUser";
                        InputName[2] = "ExcSegmt";
                        InputName[3] = "FilePath";
                        InputName[4] = "ExchangeTrades_CompanyID";
                        InputName[5] = "LckTradeDate";
                        InputName[6] = "ExpireDate";

                        InputType[0] = "V";
                        InputType[1] = "V";
                        InputType[2] = "I";
                        InputType[3] = "V";
                        InputType[4] = "C";
                        InputType[5] = "D";
                        InputType[6] = "D";

                        InputValue[0] = "InsertTradeData";
                        InputValue[1] = Session["userid"].ToString();
                        InputValue[2] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[3] = saveFilePath.ToString().Trim();
                        InputValue[4] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[5] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[5] = "1900-01-01";

                        }



                        InputValue[6] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");


                        ds = SQLProcedures.SelectProcedureArrDS("SP_INSUP_TradeNOW_OLD", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {


                            importstatus.Text = "File " + fileName + "Successfully Uploaded";


                            DataTable newold = SQLProcedures.SelectProcedureArr("SP_INSUP_TradeNOWDATE_OLD", InputName, InputType, InputValue);


                            stringdate = newold.Rows[0][0].ToString();

                            UpdateNsdlTrade();

                            InsertProduct(stringdate);

                        }
                    }
                }


                // Value 14 has its own procedure. Like values 7, 9 and 10, it reports success and
                // reads table 2 without the Settlements_Number check.
                if (ddlFileList.SelectedValue == "14")
                {
                    if (Session["userid"] != null)
                    {
                        ClearArray();

                        InputName[1] = "ModifyUser";
                        InputName[2] = "ExcSegmt";
                        InputName[3] = "FilePath";
                        InputName[4] = "ExchangeTrades_CompanyID";
                        InputName[5] = "LckTradeDate";
                        InputName[6] = "ExpireDate";

                        InputType[1] = "V";
                        InputType[2] = "I";
                        InputType[3] = "V";
                        InputType[4] = "C";
                        InputType[5] = "D";
                        InputType[6] = "D";

                        InputValue[1] = Session["userid"].ToString();
                        InputValue[2] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                        InputValue[3] = saveFilePath.ToString().Trim();
                        InputValue[4] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();

                        if (Session["LCKTRADE"] != null)
                        {
                            InputValue[5] = (Convert.ToDateTime(Session["LCKTRADE"])).ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            InputValue[5] = "1900-01-01";

                        }

                        InputValue[6] = (Convert.ToDateTime(Session["ExpireDate"])).ToString("yyyy-MM-dd");
                        ds = SQLProcedures.SelectProcedureArrDS("TradeImport_RTSCMCsv", InputName, "LockMsg", InputType, "V", InputValue, ref OutPut);

                        if (OutPut != "")
                        {
                            importstatus.Text = OutPut.ToString();
                        }
                        else
                        {
                            importstatus.Text = "File " + fileName + "Successfully Uploaded";
                            stringdate = ds.Tables[2].Rows[0]["TradeDate"].ToString();


                            InsertProduct(stringdate);

                            ShowSummary(ds, fileName, stringdate);
                        }
                    }
                }

                // Both copies are removed once the selected block has finished, whatever its
                // outcome, so a normal pass leaves no upload in either folder.
                if (File.Exists(UploadPath))
                {
                    File.Delete(UploadPath);
                }

                if (File.Exists(saveFilePath))
                {
                    File.Delete(saveFilePath);
                }

            }


        }
        catch (Exception ec)
        {


            // The exception text is HTML-encoded because a Label writes its Text as markup, which
            // is also why the <br> appended here takes effect.
            importstatus.Text = HttpUtility.HtmlEncode(ec.Message.ToString()) + "<br>";
            importstatus.Text += "Error importing. Please try again";

            // This cleanup mirrors the success path, so a failed import leaves neither copy
            // behind.
            if (File.Exists(UploadPath))
            {
                File.Delete(UploadPath);
            }

            if (File.Exists(saveFilePath))
            {
                File.Delete(saveFilePath);
            }



        }
    }


    /// <summary>
    /// Renders the import result as HTML tables into divCust and divStatus. The name of table 0's
    /// first column tells the two result shapes apart. Settlements_Number means table 0 lists
    /// duplicate settlement numbers. Any other name means table 0 lists unidentified clients and
    /// table 1 holds one summary row per settlement. Cell values are HTML-encoded before they are
    /// placed in the markup.
    /// </summary>
    public void ShowSummary(DataSet ds, string FileName, string stringdate)
    {

        string strCustInvalid = string.Empty;
        int CustInvalidTrds, i, j, k;
        string strSummary = string.Empty;
        int SummaryTrds, l;

        string strDuplicateSettlementNoValid = string.Empty;


        if (ds.Tables[0].Columns[0].ColumnName != "Settlements_Number")
        {
            // With an empty summary table, neither the client list nor the summary is built, and
            // this method does not call InsertProduct or UpdateNsdlTrade.
            if (ds.Tables[1].Rows.Count > 0)
            {


                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Convert.ToChar(34) is the double-quote character, so this writes border="1"
                    // and class="gridcellleft" with quoted values.
                    strCustInvalid = "<table width=\"100%\" border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";


                    strCustInvalid += "<tr style=\"background-color: #DBEEF3;\">";

                    CustInvalidTrds = ds.Tables[0].Rows.Count;

                    // colspan is set to the number of unidentified clients, for example 23, even
                    // though each row holds at most ten cells.
                    strCustInvalid += "<td align=\"center\" colspan='" + CustInvalidTrds + "' style=\"width:400px; \"style=\"Color:blue;\">" + "Following Clients Are not Identified" + "</td>";

                    strCustInvalid += "</tr>";

                    strCustInvalid += "<tr style=\"background-color: lavender ;text-align:left\">";
                    k = 0;
                    // Cells wrap after ten per row. With 23 clients, k has reached 10 before the
                    // 11th and the 21st cells, which gives rows of 10, 10 and 3 cells.
                    for (i = 0; i < ds.Tables[0].Rows.Count; i++)
                    {
                        k = k + 1 - 1;
                        if (k >= 10)
                        {
                            strCustInvalid += "</tr>";
                            strCustInvalid += "<tr style=\"background-color: lavender ;text-align:left\">";
                            k = 0;
                        }
                        // Table's cell
                        strCustInvalid += "<td>" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["ExchangeTrades_CustomerUCC"])) + "</td>";
                        k = k + 1;
                    }

                    strCustInvalid += "</tr>";
                    strCustInvalid += "<tr style=\"background-color: white;\">";

                    strCustInvalid += "<td align=\"center\" colspan=" + CustInvalidTrds + " style=\"Color:blue;\">" + "Please open these Clients and re-import the trade file again.." + "</td>";

                    strCustInvalid += "</tr></table>";

                    divCust.InnerHtml = strCustInvalid;
                }

                if (ds.Tables[1].Rows.Count > 0)
                {
                    strSummary = string.Empty;
                    // One row per settlement. The title cell's colspan equals that row count,
                    // while the grid itself has six columns.
                    SummaryTrds = ds.Tables[1].Rows.Count;

                    strSummary = "<table width=\"100%\" border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";

                    strSummary += "<tr style=\"background-color: white;\">";

                    strSummary += "<td align=\"center\" colspan='" + SummaryTrds + "' style=\"width:400px; \"style=\"Color:blue;\">" + "Import Summary:." + "</td>";

                    strSummary += "</tr>";

                    strSummary += "<tr style=\"background-color: #DBEEF3;\">";

                    strSummary += "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Sett.No.</td>";
                    strSummary += "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Sett.Type</td>";
                    strSummary += "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Records</td>";

                    strSummary += "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Buy Obligation</td>";
                    strSummary += "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Sell Obligation</td>";
                    strSummary += "<td align=\"center\"  style=\"width:400px; \"style=\"Color:blue;\">Net Obligation</td>";

                    strSummary += "</tr>";




                    // The three obligation columns go through Convert.ToDecimal, so a DBNull in
                    // any of them throws InvalidCastException, which reaches the catch in
                    // BtnSave_Click.
                    for (j = 0; j < ds.Tables[1].Rows.Count; j++)
                    {
                        strSummary += "<tr style=\"background-color: lavender ;text-align:left\">";

                        // The column names contain dots and spaces ("Sett.No", "Buy Obligation")
                        // and must match the procedure's result exactly, or the row indexer
                        // throws.
                        strSummary += "<td align=\"left\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[1].Rows[j]["Sett.No"])) + "</td>";
                        strSummary += "<td align=\"left\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[1].Rows[j]["Sett.Type"])) + "</td>";

                        strSummary += "<td align=\"right\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[1].Rows[j]["Records"])) + "</td>";
                        strSummary += "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[1].Rows[j]["Buy Obligation"])) + "</td>";
                        strSummary += "<td align=\"right\">" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[1].Rows[j]["Sell Obligation"])) + "</td>";
                        strSummary += "<td align=\"right\" nowrap>" + oconverter.getFormattedvaluecheckorginaldecimaltwoorfour(Convert.ToDecimal(ds.Tables[1].Rows[j]["Net Obligation"])) + "</td>";


                        strSummary += "</tr>";
                    }


                    strSummary += "</table>";

                    divStatus.InnerHtml = strSummary;
                }

                // Replaces the status text, dropping anything the caller appended, before the
                // product check below adds its own lines.
                importstatus.Text = "File " + FileName + "Successfully Uploaded" + "<br>";
                // Registers another startup call to height() for this postback, under its own key
                // JSct1 so it does not collide with the first-load registration.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "JSct1", "height();", true);
                // The trade date must be text that Convert.ToDateTime can parse. Here it comes
                // from the caller, taken from result table 2, a date procedure or the staging
                // table.
                InsertProduct(stringdate);



                // UpdateNsdlTrade refills the shared arrays after every other call in this method
                // has finished.
                UpdateNsdlTrade();
            }

        }

        else if (ds.Tables[0].Rows.Count > 0)
        {

            // Duplicate-settlement shape: the clashing numbers in table 0 are wrapped ten per row,
            // as above, and written into divCust. divStatus, the status text and the product check
            // are left untouched.
            strDuplicateSettlementNoValid = string.Empty;
            SummaryTrds = ds.Tables[0].Rows.Count;

            strDuplicateSettlementNoValid = "<table width=\"100%\" border=" + Convert.ToChar(34) + "1" + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";


            strDuplicateSettlementNoValid += "<tr style=\"background-color: #DBEEF3;\">";

            strDuplicateSettlementNoValid += "<td align=\"center\" colspan='" + SummaryTrds + "' style=\"width:400px; \"style=\"Color:blue;\">" + "Duplicate Settlement Number." + "</td>";

            strDuplicateSettlementNoValid += "</tr>";

            strDuplicateSettlementNoValid += "<tr style=\"background-color: lavender ;text-align:left\">";
            l = 0;
            for (k = 0; k < ds.Tables[0].Rows.Count; k++)
            {
                l = l + 1 - 1;
                if (l >= 10)
                {
                    strDuplicateSettlementNoValid += "</tr>";
                    strDuplicateSettlementNoValid += "<tr style=\"background-color: lavender ;text-align:left\">";
                    l = 0;
                }
                // Table's cell
                strDuplicateSettlementNoValid += "<td>" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[k]["Settlements_Number"])) + "</td>";
                l = l + 1;
            }




            strDuplicateSettlementNoValid += "</tr>";
            strDuplicateSettlementNoValid += "<tr style=\"background-color: white;\">";

            strDuplicateSettlementNoValid += "<td align=\"center\" colspan=" + SummaryTrds + " style=\"Color:blue;\">" + "Please delete one Settlement number and re-import the trade file again.." + "</td>";

            strDuplicateSettlementNoValid += "</tr></table>";


            divCust.InnerHtml = strDuplicateSettlementNoValid;


        }


    }


    /// <summary>
    /// Runs SP_INSUP_TradeNsdl with module UpdateTradeDataForNsdl for the session user, segment and
    /// company, and keeps the returned table in dt. It is called by ShowSummary and by the value 5
    /// and 8 routes, which skip ShowSummary. It needs userid, usersegid and LastCompany in session;
    /// if any is missing, ToString throws.
    /// </summary>
    public void UpdateNsdlTrade()
    {
        ClearArray();

        InputName[0] = "Module";
        InputName[1] = "ModifyUser";
        InputName[2] = "ExcSegmt";
        InputName[3] = "ExchangeTrades_CompanyID";

        InputType[0] = "V";
        InputType[1] = "V";
        InputType[2] = "I";
        InputType[3] = "C";

        InputValue[0] = "UpdateTradeDataForNsdl";
        InputValue[1] = Session["userid"].ToString();
        InputValue[2] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
        InputValue[3] = System.Web.HttpContext.Current.Session["LastCompany"].ToString().Trim();


        dt = SQLProcedures.SelectProcedureArr("SP_INSUP_TradeNsdl", InputName, InputType, InputValue);
    }

    /// <summary>
    /// Returns false, with a status message, only when the full path has no characters; otherwise
    /// it returns true. It does not look at the file's existence or contents.
    /// </summary>
    private bool IsValidFile(FileInfo FICSV)
    {
        if ((FICSV.FullName.Length <= 0))
        {
            importstatus.Text = "No File Selected!";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Resets the shared parameter slots so that values from the previous procedure do not carry
    /// over. The count passed is Length - 1, which covers indices 0 to 18, and every slot this page
    /// fills lies within that range.
    /// </summary>
    public void ClearArray()
    {
        Array.Clear(InputName, 0, InputName.Length - 1);
        Array.Clear(InputType, 0, InputType.Length - 1);
        Array.Clear(InputValue, 0, InputValue.Length - 1);
    }

    /// <summary>
    /// Asks SP_SelectTradeProduct, with module SelectNullPId, for trades of the session segment on
    /// strDate that have no product id. strDate is parsed by Convert.ToDateTime under the current
    /// culture and sent as yyyy-MM-dd, so unparseable text throws. The reformatted date is also
    /// stored in hdnDate, which is how btnYes_Click gets the same date on its later postback.
    /// </summary>
    public void InsertProduct(string strDate)
    {


        ClearArray();

        InputName[0] = "Module";
        InputName[1] = "Segment";
        InputName[2] = "tradedate";

        InputType[0] = "V";
        InputType[1] = "V";
        InputType[2] = "V";

        InputValue[0] = "SelectNullPId";
        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();

        InputValue[2] = Convert.ToDateTime(strDate).ToString("yyyy-MM-dd");

        hdnDate.Value = InputValue[2].ToString();

        dt1 = SQLProcedures.SelectProcedureArr("[SP_SelectTradeProduct]", InputName, InputType, InputValue);




        // Any returned row means missing product ids: a three-line warning is appended to the
        // status text and the Yes/No row is made visible. With no rows, nothing on screen changes.
        if (dt1.Rows.Count > 0)
        {
            importstatus.Text += "Some ProductIds Are Missing." + "<br>";
            importstatus.Text += "You Have to Import Latest security master Files to get those Ids" + "<br>";

            importstatus.Text += "Press Yes To Continue";

            lblYesNo.Text = "";
            trYesNo.Style["display"] = "";

        }


    }

    /// <summary>
    /// Handles the user's Yes after missing product ids were reported. It reloads the missing
    /// trades for the date kept in hdnDate and keeps the lines of security.txt whose symbol and
    /// series match one of them. It writes those lines to updatedfile\security.txt, bulk loads that
    /// file and lets FetchDataTxt upsert the products. The status text and the Yes/No row change
    /// only when BulkImportPID succeeds.
    /// </summary>
    protected void btnYes_Click(object sender, EventArgs e)
    {


        // security.txt is expected directly under the SaveCSVsql folder. The setting is joined by
        // plain concatenation before GetFullPath.
        string saveFilePath = Path.GetFullPath(ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "security.txt");
        securitytxt = new FileInfo(saveFilePath);


        ClearArray();

        InputName[0] = "Module";
        InputName[1] = "Segment";
        InputName[2] = "tradedate";

        InputType[0] = "V";
        InputType[1] = "V";
        InputType[2] = "V";

        InputValue[0] = "SelectNullPId";
        InputValue[1] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();

        // hdnDate was set by InsertProduct during the import postback, so the same yyyy-MM-dd
        // trade date is used here.
        InputValue[2] = hdnDate.Value;

        dt1 = SQLProcedures.SelectProcedureArr("SP_SelectTradeProduct", InputName, InputType, InputValue);

        StringBuilder sb = new StringBuilder();


        // Each line is split on '|'. Field 1 is compared with the trade's symbol and field 2 with
        // its series, and only the database side is trimmed. A line needs at least three fields,
        // or the comparison throws IndexOutOfRangeException.
        using (StreamReader r = new StreamReader(securitytxt.ToString()))
        {
            while (!r.EndOfStream)
            {
                securityLine = r.ReadLine();

                string[] split = securityLine.Split(new Char[] { '|' });
                for (int count = 0; count < dt1.Rows.Count; count++)
                {
                    string s = dt1.Rows[count]["exchangetrades_securityseries"].ToString().Trim();
                    // Series BE, BT, IL and RL are matched as EQ, the same mapping FetchDataTxt
                    // applies. For example, a missing trade in ABC with series BT matches a line
                    // whose fields 1 and 2 are ABC and EQ.
                    if (s == "BE" || s == "BT" || s == "IL" || s == "RL")
                    {
                        s = "EQ";
                    }
                    if (split[1] == dt1.Rows[count]["exchangetrades_securitysymbol"].ToString().Trim() && split[2] == s)
                    {
                        // A line is appended once for each missing trade it matches, so several
                        // trades in the same symbol and series write it several times. With no
                        // missing trades, the output file is empty.
                        sb.Append(securityLine + '\n');
                    }
                }
            }
        }

        // The output goes into the updatedfile subfolder. StreamWriter replaces any earlier file
        // there and throws DirectoryNotFoundException if the folder does not exist.
        string path = Path.GetFullPath(ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "\\updatedfile\\security.txt");

        StreamWriter w = new StreamWriter(path);

        w.Write(sb);
        w.Close();

        // Stops here on a failed load, so the error from BulkImportPID stays visible and the
        // Yes/No row remains for another try.
        if (!BulkImportPID())
        {
            return;
        }
        importstatus.Text = "Data Updated Successfully";
        lblYesNo.Text = "";
        trYesNo.Style["display"] = "none";
    }

    /// <summary>
    /// Bulk loads updatedfile\security.txt into TempTableAll through CsvBulkImportPID, then calls
    /// FetchDataTxt. It returns false, with an encoded error in the status, only when the bulk load
    /// throws. FetchDataTxt runs outside the try, so its exceptions reach the caller.
    /// </summary>
    public bool BulkImportPID()
    {
        ClearArray();
        path = Path.GetFullPath(ConfigurationManager.AppSettings["SaveCSVsql"].ToString() + "\\updatedfile\\security.txt");
        try
        {
            TableName = "TempTableAll";
            InputName[0] = "FilePath";
            InputName[1] = "TempTableName";

            InputType[0] = "V";
            InputType[1] = "V";

            InputValue[0] = path.ToString().Trim();
            InputValue[1] = TableName.ToString().Trim();

            SQLProcedures.SelectProcedureArr("CsvBulkImportPID", InputName, InputType, InputValue);
        }
        catch (Exception ec)
        {
            importstatus.Text = HttpUtility.HtmlEncode(ec.Message.ToString()) + "<br>";
            importstatus.Text += "Error importing. Please try again";
            return false;
        }
        FetchDataTxt();
        return true;

    }


    /// <summary>
    /// Reads the staged security rows back with module SelectTempTablePid. For each row with a
    /// non-empty Symbol, it builds one InsUpdateMasterProductTxt call to the same procedure. A
    /// column that is DBNull or empty leaves its slot null after ClearArray. The company id is
    /// looked up per row through GetCompanyIdTxt, which has its own arrays.
    /// </summary>
    public void FetchDataTxt()
    {
        ClearArray();

        InputName[0] = "Module";
        InputName[1] = "ProductsName";
        InputName[2] = "ProductsCompanyID";
        InputName[3] = "ProductsShortName";
        InputName[4] = "Symbol";
        InputName[5] = "ISIN_Number";
        InputName[6] = "ISIN_FaceValue";
        InputName[7] = "Equity_EffectiveDate";
        InputName[8] = "Equity_Series";
        InputName[9] = "Equity_TradingLot";
        InputName[10] = "Equity_ListingDate";
        InputName[11] = "Equity_TickerCode";

        InputName[12] = "Segment";
        InputName[13] = "tradedate";
        InputName[14] = "SegmentId";

        InputType[0] = "V";
        InputType[1] = "V";
        InputType[2] = "V";
        InputType[3] = "V";
        InputType[4] = "V";
        InputType[5] = "V";
        InputType[6] = "DE";
        InputType[7] = "D";
        InputType[8] = "V";
        InputType[9] = "DE";
        InputType[10] = "D";
        InputType[11] = "V";

        InputType[12] = "V";
        InputType[13] = "V";
        InputType[14] = "V";

        // The read call still sends the full product parameter list, filled with empty strings,
        // zeros and the date parsed from the literal, all formatted with the current culture.
        InputValue[0] = "SelectTempTablePid";
        InputValue[1] = "";
        InputValue[2] = "";
        InputValue[3] = "";
        InputValue[4] = "";
        InputValue[5] = "";
        InputValue[6] = "0.00";
        InputValue[7] = Convert.ToDateTime("1900-01-01").ToString();
        InputValue[8] = "";
        InputValue[9] = "0.00";
        InputValue[10] = Convert.ToDateTime("1900-01-01").ToString();
        InputValue[11] = "";

        InputValue[12] = "";
        InputValue[13] = "";
        InputValue[14] = "";

        DataTable dt = SQLProcedures.SelectProcedureArr("ImportTxtISInData1", InputName, InputType, InputValue);


        if (dt.Rows.Count > 0)
        {

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Rows whose Symbol is DBNull or empty are skipped entirely, so no upsert is sent
                // for them.
                if ((System.DBNull.Value != (dt.Rows[i]["Symbol"])) && dt.Rows[i]["Symbol"].ToString() != "")
                {
                    // Clears the values of the read call, so each upsert starts from empty slots.
                    ClearArray();

                    InputName[0] = "Module";
                    InputName[1] = "ProductsName";
                    InputName[2] = "ProductsCompanyID";
                    InputName[3] = "ProductsShortName";
                    InputName[4] = "symbol";
                    InputName[5] = "ISIN_Number";
                    InputName[6] = "ISIN_FaceValue";
                    InputName[7] = "Equity_Series";
                    InputName[8] = "Equity_TradingLot";
                    InputName[9] = "Equity_ListingDate";
                    InputName[10] = "Equity_TickerCode";
                    InputName[11] = "Equity_EffectiveDate";


                    InputName[12] = "Segment";
                    InputName[13] = "tradedate";
                    InputName[14] = "SegmentId";


                    InputType[0] = "V";
                    InputType[1] = "V";
                    InputType[2] = "V";
                    InputType[3] = "V";
                    InputType[4] = "V";
                    InputType[5] = "V";
                    InputType[6] = "DE";
                    InputType[7] = "V";
                    InputType[8] = "DE";
                    InputType[9] = "D";
                    InputType[10] = "V";
                    InputType[11] = "D";

                    InputType[12] = "I";
                    InputType[13] = "V";
                    InputType[14] = "V";


                    InputValue[0] = "InsUpdateMasterProductTxt";
                    if ((System.DBNull.Value != (dt.Rows[i]["CmpName"])) && dt.Rows[i]["CmpName"].ToString() != "")
                    {
                        InputValue[1] = dt.Rows[i]["CmpName"].ToString();
                    }
                    // Called after slots 0 and 1 are set and before slot 3. It must not touch the
                    // main arrays, which is why it works on InputName1 and its sibling arrays.
                    InputValue[2] = GetCompanyIdTxt(dt.Rows[i]["Symbol"].ToString().Trim());
                    if ((System.DBNull.Value != (dt.Rows[i]["Symbol"])) && dt.Rows[i]["Symbol"].ToString() != "")
                    {
                        InputValue[3] = dt.Rows[i]["Symbol"].ToString();
                    }


                    if ((System.DBNull.Value != (dt.Rows[i]["Symbol"])) && dt.Rows[i]["Symbol"].ToString() != "")
                    {
                        InputValue[4] = dt.Rows[i]["Symbol"].ToString();
                    }

                    if ((System.DBNull.Value != (dt.Rows[i]["ISIN"])) && dt.Rows[i]["ISIN"].ToString() != "")
                    {
                        InputValue[5] = dt.Rows[i]["ISIN"].ToString();
                    }

                    if ((System.DBNull.Value != (dt.Rows[i]["FaceValue"])) && dt.Rows[i]["FaceValue"].ToString() != "")
                    {
                        // Face value is stored divided by 100, so 1000 becomes 10 and 250 becomes
                        // 2.5. Convert.ToString uses the current culture's decimal separator.
                        InputValue[6] = Convert.ToString(Convert.ToDecimal(dt.Rows[i]["FaceValue"]) / 100);
                    }


                    if ((System.DBNull.Value != (dt.Rows[i]["Series"])) && dt.Rows[i]["Series"].ToString() != "")
                    {
                        string s = dt.Rows[i]["Series"].ToString().Trim();

                        // The same four series codes that btnYes_Click treats as EQ are stored as
                        // EQ; any other series is kept as read.
                        if (s == "BE" || s == "BT" || s == "IL" || s == "RL")
                        {
                            InputValue[7] = "EQ";
                        }
                        else
                        {
                            InputValue[7] = dt.Rows[i]["Series"].ToString();
                        }

                    }

                    if ((System.DBNull.Value != (dt.Rows[i]["LotSize"])) && dt.Rows[i]["LotSize"].ToString() != "")
                    {
                        InputValue[8] = dt.Rows[i]["LotSize"].ToString();
                    }

                    // Both date columns hold a number of seconds after referenceDate, so 86400
                    // gives the day after it. The result is turned into text with the current
                    // culture.
                    DateTime referenceDate = new DateTime(1980, 1, 1);
                    if ((System.DBNull.Value != (dt.Rows[i]["ListingDate"])) && dt.Rows[i]["ListingDate"].ToString() != "")
                    {
                        InputValue[9] = referenceDate.AddSeconds(Convert.ToDouble(dt.Rows[i]["ListingDate"].ToString())).ToString();
                    }

                    if ((System.DBNull.Value != (dt.Rows[i]["Token"])) && dt.Rows[i]["Token"].ToString() != "")
                    {
                        InputValue[10] = dt.Rows[i]["Token"].ToString();
                    }

                    if ((System.DBNull.Value != (dt.Rows[i]["IssuseStrtDate"])) && dt.Rows[i]["IssuseStrtDate"].ToString() != "")
                    {
                        InputValue[11] = referenceDate.AddSeconds(Convert.ToDouble(dt.Rows[i]["IssuseStrtDate"].ToString())).ToString();
                    }




                    // Slot 12 sends usersegid typed I, and slot 13 sends the trade date saved in
                    // hdnDate. Slot 14 sends ExchangeSegmentID from session, which must be set or
                    // ToString throws.
                    InputValue[12] = System.Web.HttpContext.Current.Session["usersegid"].ToString().Trim();
                    InputValue[13] = hdnDate.Value;

                    InputValue[14] = System.Web.HttpContext.Current.Session["ExchangeSegmentID"].ToString().Trim();

                    // One upsert per staged row with a symbol; the returned table is not used.
                    SQLProcedures.SelectProcedureArr("ImportTxtISInData1", InputName, InputType, InputValue);
                }

            }


        }
    }




    /// <summary>
    /// Finds a company id for a symbol by matching names. It loads every company through ImportData
    /// and the staged row for the symbol through ImportTxtISInData. It returns the Company_ID of
    /// the first company whose trimmed Company_Name equals the staged NAME OF COMPANY, using an
    /// exact, case-sensitive comparison. It returns an empty string when nothing matches and null
    /// when the company list is empty. It runs once per staged row and reloads the whole company
    /// list each time.
    /// </summary>
    public string GetCompanyIdTxt(string symbol)
    {

        string compID = string.Empty;

        ClearArray1();

        InputName1[0] = "Module";
        InputType1[0] = "V";
        InputValue1[0] = "SelectMaster_Companies";

        DataTable dt = SQLProcedures.SelectProcedureArr("ImportData", InputName1, InputType1, InputValue1);


        ClearArray1();

        InputName1[0] = "Module";
        InputName1[1] = "symbol";

        InputType1[0] = "V";
        InputType1[1] = "V";

        InputValue1[0] = "SelectTempTableBySymbol";
        InputValue1[1] = symbol.ToString().Trim();

        DataTable findtable = SQLProcedures.SelectProcedureArr("ImportTxtISInData", InputName1, InputType1, InputValue1);
        if (dt.Rows.Count > 0)
        {
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // findtable.Rows[0] is read on every pass. So if the company list is non-empty and
                // the symbol has no staged row, this line throws.
                if (dt.Rows[i]["Company_Name"].ToString().Trim() == findtable.Rows[0]["NAME OF COMPANY"].ToString().Trim())
                {
                    compID = dt.Rows[i]["Company_ID"].ToString().Trim();
                    break;
                }

            }
        }
        else
        {
            compID = null;
        }
        return compID;
    }




    /// <summary>
    /// Dismisses the missing-product prompt by clearing the status text and hiding the Yes/No row;
    /// nothing is written to the database.
    /// </summary>
    protected void btnNo_Click(object sender, EventArgs e)
    {
        importstatus.Text = "";
        lblYesNo.Text = "";
        trYesNo.Style["display"] = "none";
    }

    /// <summary>
    /// Same reset as ClearArray, applied to the second parameter set used by GetCompanyIdTxt.
    /// </summary>
    public void ClearArray1()
    {
        Array.Clear(InputName1, 0, InputName1.Length - 1);
        Array.Clear(InputType1, 0, InputType1.Length - 1);
        Array.Clear(InputValue1, 0, InputValue1.Length - 1);
    }



    /// <summary>
    /// Shows the expected file-name pattern for the chosen format in lblMessage. Values with no
    /// branch here (7 to 11, 14 and 22 to 25) leave the label as it was, and value 0 empties it.
    /// </summary>
    protected void ddlFileList_SelectedIndexChanged(object sender, EventArgs e)
    {

        #region FilesList
        if (ddlFileList.SelectedValue != "0")
        {
            if (ddlFileList.SelectedValue == "1")
            {
                // memcode and DDMMYYYY are written out literally; the text is a pattern for the
                // user to follow, not a generated file name.
                lblMessage.Text = "C_" + "memcode" + "_TRD_" + "DDMMYYYY" + ".csv[FTP - Member Folder / Reports]";
            }
            else if (ddlFileList.SelectedValue == "2")
            {
                lblMessage.Text = "DDMMYYYY_" + "memcode" + "_" + "1_P" + ".txt [FTP - Member Folder / Onlinebackup]";
            }
            else if (ddlFileList.SelectedValue == "3")
            {
                lblMessage.Text = "DDMMYYYY_" + "memcode" + ".txt [FTP - Member Folder / Onlinebackup]";
            }
            else if (ddlFileList.SelectedValue == "4")
            {
                lblMessage.Text = "trade.txt [NEAT/NEATPlus/Final TXT (Online backup)]";
            }
            else if (ddlFileList.SelectedValue == "5")
            {
                lblMessage.Text = "ODIN File";
            }
            else if (ddlFileList.SelectedValue == "6")
            {
                lblMessage.Text = "NOW/BEST Txt File";
            }

            else if (ddlFileList.SelectedValue == "13")
            {
                lblMessage.Text = "Trade Modification File From NCMS";
            }
            else if (ddlFileList.SelectedValue == "15")
            {
                lblMessage.Text = "OFS_TRD_ddmmyyyy_TMCode.txt";
            }

            else if (ddlFileList.SelectedValue == "16")
            {
                lblMessage.Text = "FT's PT TXT Trade Files";
            }
            else if (ddlFileList.SelectedValue == "17")
            {
                lblMessage.Text = "SharePro's TXT Trade Files";
            }

            else if (ddlFileList.SelectedValue == "18")
            {
                lblMessage.Text = "MOSL's csv Files[dd-MM-yyyy_TRADES_csv.csv]";
            }

            else if (ddlFileList.SelectedValue == "19")
            {
                lblMessage.Text = "mmDDTRD.txt [JM Txt Files]";
            }
            else if (ddlFileList.SelectedValue == "20")
            {
                lblMessage.Text = "BB_ScripSymbol_TRD_ddmmyyyy_TMCode.txt";
            }
            else if (ddlFileList.SelectedValue == "21")
            {
                lblMessage.Text = "NSECM_mmDDYYYY_yyyy-mm-ddhhmmss.txt";
            }
            else if (ddlFileList.SelectedValue == "12")
            {
                lblMessage.Text = "DDMMYYYY_" + "memcode" + ".txt [FTP - Member Folder / Onlinebackup]";
            }

        }
        else if (ddlFileList.SelectedValue == "0")
        {
            lblMessage.Text = "";
        }

        #endregion

    }
}
