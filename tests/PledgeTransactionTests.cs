/*
 * Tests the margin pledge release page. Show lists client holdings in a release-from account,
 * Process moves ticked release quantities to the release-to account, and the export list returns
 * Excel or PDF. Every test seeds three holdings in account 21, signs in on segment 1 and posts
 * Show before acting. ZipArchive is what opens the Excel answer.
 */
using System.IO.Compression;

public class PledgeTransactionTests
{
    const string Page = "management/PledgeTransactions.aspx";
    /// <summary>
    /// Each account value joins, with tildes, the account id, DPID, client id and account type of a
    /// seeded master_dpaccounts row, then an empty field and 0. From is account 21 and To is
    /// account 22.
    /// </summary>
    const string From = "21~12033200~00000021~[MRGINP]~~0", To = "22~12033200~00000022~[MRGINR]~~0";

    public PledgeTransactionTests()
    {
        Site.Sql("delete from trans_demattransactions; delete from master_dpaccounts where DPAccounts_ID in (21, 22); delete from tbl_master_contact where cnt_internalId like 'CLP%'; delete from Master_Equity; delete from Master_Products");
        Site.Sql(@"insert into master_dpaccounts (DPAccounts_ID, DPACCounts_CompanyID, DPACCounts_ExchangeSegmentID, DPACCounts_DPID, DPACCounts_ClientID,
            DPACCounts_AccountType, DPACCounts_ShortName) values (21, 'COR0000001', 0, '12033200', '00000021', '[MRGINP]', 'Margin Pledge Pool'),
            (22, 'COR0000001', 0, '12033200', '00000022', '[MRGINR]', 'Margin Repledge Pool')");
        Site.Sql("insert into tbl_master_contact values ('CLP0000031', 'Dev Pledger', 1, 'UCP031'), ('CLP0000032', 'Esha Pledger', 2, 'UCP032')");
        Site.Sql("insert into Master_Products (Products_ID, Products_Name, Products_ISIN) values (901, 'Infosys Ltd', 'INE009A01021'), (902, 'Tata Consultancy', 'INE467B01029')");
        // All three holdings sit in account 21, with references PO1 to PO3: Dev Pledger holds 100
        // of INE009A01021, and Esha Pledger holds 50 of INE467B01029 and 75.5 of INE009A01021.
        Site.Sql(@"insert into trans_demattransactions (DematTransactions_Date, DematTransactions_ExchangeSegmentID, DematTransactions_CompanyID, DematTransactions_CustomerID,
            DematTransactions_ISIN, DematTransactions_ProductID, DematTransactions_Quantity, DematTransactions_ownAccountT, DematTransactions_Reference) values
            ('2026-12-01', 1, 'COR0000001', 'CLP0000031', 'INE009A01021', 901, 100, 21, 'PO1'),
            ('2026-12-01', 1, 'COR0000001', 'CLP0000032', 'INE467B01029', 902, 50, 21, 'PO2'),
            ('2026-12-01', 1, 'COR0000001', 'CLP0000032', 'INE009A01021', 901, 75.5, 21, 'PO3')");
    }

    static Dictionary<string, string> Form(string from = From) => new()
    {
        ["DtTransferDate"] = "13-12-2026", ["ddlAccountType"] = "M", ["ddlReleaseFromAc"] = from, ["ddlReleaseToAc"] = To,
        ["Clients"] = "rdbClientALL", ["Scrips"] = "rdbScripAll", ["ddlGroup"] = "0", ["Groups"] = "rdddlgrouptypeAll", ["Branches"] = "rdbranchAll",
        ["ddlExport"] = "0"
    };

    static Site Shown(string from = From)
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        var form = Form(from); form["btnshow"] = "Show";
        site.PostBack(form);
        return site;
    }

    [Fact]
    public void ShowListsThePledgedHoldingsUnderTheHeadingLine()
    {
        var site = Shown();
        Assert.Contains("RecordDisplay();", site.Html);
        // The heading line echoes the transfer date and the short names of both accounts.
        Assert.Contains("<b>Transfer Date : </b> 13-12-2026", site.Html);
        Assert.Contains("<b>Release From : </b> Margin Pledge Pool", site.Html);
        Assert.Contains("<b>Release To : </b> Margin Repledge Pool", site.Html);
        Assert.Contains("Dev Pledger", site.Html);
        Assert.Contains("INE467B01029", site.Html);
        // The release quantity fields open filled with each holding's full quantity, and 75.5 is
        // kept as it is.
        Assert.Contains("value=\"100\"", site.Html);
        Assert.Contains("value=\"75.5\"", site.Html);
        Assert.Contains("UCP031", site.Html);
    }

    [Fact]
    public void AccountWithNoHoldingsSaysNoRecordFound()
    {
        // Account 22 holds nothing, so a Show with it as the source finds no rows.
        var site = Shown(To);
        Assert.Contains("alertstatus('No Record Found !! ');", site.Html);
        Assert.DoesNotContain("Dev Pledger", site.Html);
    }

    [Fact]
    public void ProcessMovesTheReleaseQuantityToTheOtherAccount()
    {
        var site = Shown();
        var form = Form();
        // The first row releases 40 of Dev Pledger's 100, the second keeps its prefilled full
        // quantity, and the third gets a quantity but no tick.
        form["grdInterAcTransfer$ctl02$chkSelected"] = "on"; form["grdInterAcTransfer$ctl02$txtReleaseQty"] = "40";
        form["grdInterAcTransfer$ctl03$chkSelected"] = "on"; form["grdInterAcTransfer$ctl03$txtReleaseQty"] = site.Field("grdInterAcTransfer$ctl03$txtReleaseQty");
        form["grdInterAcTransfer$ctl04$txtReleaseQty"] = "50"; form["txtRemarks"] = "release"; form["btnProcessing1"] = "Process";
        site.PostBack(form);
        Assert.Contains("alertstatus('Processing Successfully !!');", site.Html);
        // The release is written as a new row from account 21 to account 22, carrying the
        // holding's reference, the transfer date and the remarks.
        Assert.Equal(1L, Site.Scalar(@"select count(*) from trans_demattransactions where DematTransactions_ownAccountS = 21 and DematTransactions_ownAccountT = 22
            and DematTransactions_CustomerID = 'CLP0000031' and DematTransactions_Quantity = 40 and DematTransactions_Reference = 'PO1'
            and DematTransactions_Date = '2026-12-13' and DematTransactions_Remarks = 'release'"));
        Assert.Equal(1L, Site.Scalar("select count(*) from trans_demattransactions where DematTransactions_ownAccountS = 21 and DematTransactions_CustomerID = 'CLP0000032' and DematTransactions_Quantity = 75.5"));
        // A new Show nets the release against the holding, so 100 - 40 = 60 is offered.
        Assert.Contains("value=\"60\"", Shown().Html);
    }

    [Fact]
    public void ProcessWithATickedRowWithoutAReleaseQuantityAsksForOneAndMovesNothing()
    {
        var site = Shown();
        var form = Form();
        // A ticked row with an empty release quantity stops the whole Process before any row is
        // written.
        form["grdInterAcTransfer$ctl02$chkSelected"] = "on"; form["grdInterAcTransfer$ctl02$txtReleaseQty"] = "";
        form["btnProcessing1"] = "Process";
        site.PostBack(form);
        Assert.Contains("alertstatus('Enter a release quantity for each ticked row.');", site.Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from trans_demattransactions where DematTransactions_ownAccountS = 21"));
    }

    [Fact]
    public void ExportsToExcel()
    {
        var site = Shown();
        var form = Form(); form["ddlExport"] = "1";
        // Choosing export value 1 as a post-back of ddlExport answers with an .xlsx file, which is
        // read here as a zip package.
        var answer = site.PostBackRaw(form, "ddlExport");
        Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", answer.Content.Headers.ContentType.MediaType);
        using var zip = new ZipArchive(new MemoryStream(answer.Content.ReadAsByteArrayAsync().Result));
        // Falls back to the first worksheet entry when sheet1.xml is not at its usual path.
        var sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml")?.Open() ?? zip.Entries.First(e => e.FullName.Contains("worksheets/")).Open()).ReadToEnd();
        Assert.Contains("Sample Broking Ltd", sheet);
        Assert.Contains("Margin RePledge/RePledge Release Transfer 13-12-2026", sheet);
        Assert.Contains("Dev Pledger", sheet);
        Assert.Contains("UCP031", sheet);
        // Quantities in the sheet carry two decimals, so Dev Pledger's 100 appears as 100.00.
        Assert.Contains("100.00", sheet);
        Assert.Contains("Pledge OrderNum", sheet);
    }

    [Fact]
    public void ExportsToPdf()
    {
        var site = Shown();
        var form = Form(); form["ddlExport"] = "2";
        var answer = site.PostBackRaw(form, "ddlExport");
        Assert.Equal("application/pdf", answer.Content.Headers.ContentType.MediaType);
        // Export value 2 gives a PDF. PdfPig pulls the text of every page, so the checks do not
        // depend on which page a row lands on.
        using var pdf = UglyToad.PdfPig.PdfDocument.Open(answer.Content.ReadAsByteArrayAsync().Result);
        var text = string.Join("\n", pdf.GetPages().Select(p => p.Text));
        Assert.Contains("Sample Broking Ltd", text);
        Assert.Contains("Margin RePledge/RePledge Release Transfer", text);
        Assert.Contains("Esha Pledger", text);
        Assert.Contains("UCP032", text);
    }
}
