/// <summary>
/// Exercises slip book issuing on the CDSL page and the DP ID page against a fixed stock for DP
/// 12033200. That stock holds series A books 1 to 2 with slips 1 to 50, and an unprefixed book 10
/// with slips 101 to 125. Each test signs in, loads a page, posts an issue or show callback built
/// by Form, and then checks the callback text and the issue table. Contact calls the page's
/// GetContactName method. Its tilde-separated argument asks for the next free slip ('pre'), the
/// books covering a slip range ('slip') or the slips of a book range ('book').
/// </summary>
public class SlipBookTests
{
    const string Boid = "1203320000077701";

    /// <summary>
    /// Runs before every test, so each starts with an empty issue table, the same two stock rows,
    /// and a fresh client row for Boid with no ledger entries. The account number 00077701 checked
    /// later comes from this client row.
    /// </summary>
    public SlipBookTests()
    {
        Site.Sql("delete from Master_DPSlipsIssue; delete from Master_DPSlipsStock");
        Site.Sql(@"insert into Master_DPSlipsStock (DPSlipsStock_DPID, DPSlipsStock_SlipType, DPSlipsStock_SlipNoPrefix,
            DPSlipsStock_BookFrom, DPSlipsStock_BookTo, DPSlipsStock_SlipFrom, DPSlipsStock_SlipTo) values
            ('12033200', 'DIS', 'A', 1, 2, 1, 50), ('12033200', 'DIS', null, 10, 10, 101, 125)");
        Site.Sql("delete from master_cdslclients where cdslclients_boid = @b; delete from Trans_AccountsLedger where AccountsLedger_SubAccountID = @b", ("b", Boid));
        Site.Sql("insert into master_cdslclients values (@b, '00077701', 'Slip Holder Test', null, 'Active', null, 'sign/77701.png')", ("b", Boid));
    }

    /// <summary>
    /// txtTotalBook is sent empty when no book range is given and as 1 otherwise, so a slip-only
    /// issue posts all book fields empty.
    /// </summary>
    static Dictionary<string, string> Form(string date, string series, string from, string to, string bookFrom, string bookTo) => new()
    {
        ["ddlDPID"] = "12033200", ["txtAccount"] = "Slip Holder Test", ["txtAccount_hidden"] = Boid, ["txtDate"] = date,
        ["ddlSlipType"] = "DIS", ["ddlPOA"] = "N", ["Cmb_IsSlipLoose"] = "N", ["Cmb_DisFormat"] = "New", ["txtSeries"] = series,
        ["txtSlipFrom"] = from, ["txtSlipTo"] = to, ["txtBookNoFrom"] = bookFrom, ["txtBookNoTo"] = bookTo,
        ["txtTotalBook"] = bookFrom == "" ? "" : "1", ["txtRemarks"] = "test issue"
    };

    static string Contact(Site site, string page, string argument) =>
        site.PageMethod(page, "GetContactName", "{\"custid\":\"" + argument + "\"}");

    [Fact]
    public void IssuesABookToTheCdslAccountAndTheNextFreeSlipMovesPastIt()
    {
        var site = Site.SignedIn(2);
        site.Get("management/frm_IssueSlipBooks.aspx?type=CDSL");
        var answer = site.Callback("ASPxComboBox1", "Cissue", Form("13-12-2026", "A", "1", "25", "1", "1"));
        Assert.Contains("\"cpDataExists\":\"1,Slips 1 to 25 issued successfully.\"", answer);
        // The form date 13-12-2026 is day first and is expected back as 2026-12-13, with one
        // status-I row per slip, 25 in all.
        Assert.Equal(25L, Site.Scalar("select count(*) from Master_DPSlipsIssue where DPSlipsIssue_AccountID = '00077701' and DPSlipsIssue_SlipNoPrefix = 'A' and DPSlipsIssue_IssueDate = '2026-12-13' and DPSlipsIssue_Status = 'I'"));
        // With slips 1 to 25 gone, the next free slip is 26, and the answer pairs it with book 2
        // of the 1 to 50 range.
        Assert.Contains("s,26,2", Contact(site, "management/frm_IssueSlipBooks.aspx", "12033200~DIS~A~pre~~~~"));
    }

    [Fact]
    public void IssuesSlipsWithoutSeriesOnTheDpIdPage()
    {
        var site = Site.SignedIn(2);
        site.Get("management/frm_IssueSlipBooks1.aspx");
        Assert.Contains("Sample Broking Ltd [12033200]", site.Html);
        var answer = site.Callback("ASPxComboBox1", "Cissue", Form("2026-12-14", "", "101", "110", "", ""));
        Assert.Contains("\"cpDataExists\":\"1,Slips 101 to 110 issued successfully.\"", answer);
        // An empty series is stored as a null prefix rather than an empty string, so the count
        // tests is null.
        Assert.Equal(10L, Site.Scalar("select count(*) from Master_DPSlipsIssue where DPSlipsIssue_AccountID = @b and DPSlipsIssue_SlipNoPrefix is null and DPSlipsIssue_IssueDate = '2026-12-14'", ("b", Boid)));
        Assert.Contains("s,111,10", Contact(site, "management/frm_IssueSlipBooks1.aspx", "12033200~DIS~~pre~~~~"));
    }

    [Fact]
    public void IssuingTheSameSlipsAgainIsRefused()
    {
        var site = Site.SignedIn(2);
        site.Get("management/frm_IssueSlipBooks.aspx?type=CDSL");
        site.Callback("ASPxComboBox1", "Cissue", Form("13-12-2026", "A", "20", "30", "", ""));
        // Slips 30 to 31 overlap the earlier 20 to 30 only at 30. The message names just 30, yet
        // 31 is not issued either.
        var again = site.Callback("ASPxComboBox1", "Cissue", Form("13-12-2026", "A", "30", "31", "", ""));
        Assert.Contains("\"cpDataExists\":\"0,Slips already issued: 30\"", again);
        // The 11 rows are slips 20 to 30 from the first call, so the refused request stored
        // nothing.
        Assert.Equal(11L, Site.Scalar("select count(*) from Master_DPSlipsIssue"));
        var outside = site.Callback("ASPxComboBox1", "Cissue", Form("13-12-2026", "A", "49", "52", "", ""));
        // Slips 49 and 50 are in stock, but 51 and 52 pass the range end of 50, and the whole
        // range is refused.
        Assert.Contains("\"cpDataExists\":\"0,Slips 49 to 52 are not in the stock.\"", outside);
    }

    [Fact]
    public void GetContactNameAnswersNextSlipBooksOfASlipRangeAndSlipsOfABookRange()
    {
        var site = Site.SignedIn(2);
        const string page = "management/frm_IssueSlipBooks.aspx";
        // Before any issue, the next free A slip is 1 in book 1 and the next unprefixed slip is
        // 101 in book 10. A slip type with no stock (PLG) gives empty fields.
        Assert.Contains("s,1,1", Contact(site, page, "12033200~DIS~A~pre~~~~"));
        Assert.Contains("s,101,10", Contact(site, page, "12033200~DIS~~pre~~~~"));
        Assert.Contains("s,,", Contact(site, page, "12033200~PLG~~pre~~~~"));
        // Slips 20 to 30 span book 1 (slips 1 to 25) and book 2 (slips 26 to 50), so the answer
        // names books 1 to 2. Asking for book 2 in the last two fields maps back to slips 26 to
        // 50.
        Assert.Contains("b,1,2,2", Contact(site, page, "12033200~DIS~A~slip~20~30~~"));
        Assert.Contains("assignSlip,26,50", Contact(site, page, "12033200~DIS~A~book~~~2~2"));
        Assert.Contains("b,1,2", Contact(site, "management/frm_IssueSlipBooks1.aspx", "12033200~DIS~A~slip~20~30~~"));
    }

    [Fact]
    public void ShowFillsTheSignatureGridAndTheLedgerBalance()
    {
        Site.Sql(@"insert into Trans_AccountsLedger (AccountsLedger_TransactionDate, AccountsLedger_MainAccountID, AccountsLedger_SubAccountID,
            AccountsLedger_AmountDr, AccountsLedger_AmountCr, AccountsLedger_ExchangeSegmentID, AccountsLedger_CompanyID) values
            ('2026-11-01', 'SYSTM00042', @b, 300, 0, 2, 'COR0000001'), ('2026-11-20', 'SYSTM00042', @b, 0, 49.5, 2, 'COR0000001'),
            ('2026-11-21', 'SYSTM00043', @b, 1000, 0, 2, 'COR0000001')", ("b", Boid));
        var site = Site.SignedIn(2);
        site.Get("management/frm_IssueSlipBooks.aspx?type=CDSL");
        var answer = site.Callback("gridSign", "Cshow", Form("13-12-2026", "", "", "", "", ""));
        Assert.Contains("\"cpTranDateValue\":\"21-11-2026\"", answer);
        // 250.50 is the 300 debit less the 49.5 credit of the SYSTM00042 rows. The 1000 under
        // SYSTM00043 stays out of the balance, while the expected date 21-11-2026 is that row's
        // date.
        Assert.Contains("\"cpLedgerBalance\":\"250.50\"", answer);
        Assert.Contains("\"cpBenID\":\"Slip Holder Test\"", answer);
        Assert.Contains("<td>sign/77701.png</td>", answer);
    }
}
