/// <summary>
/// Covers the inter-account transfer page. The page lists clients whose balance under a source main
/// account passes a start amount and posts chosen amounts to a target account as journal vouchers.
/// Form builds one full post of the page's filters, and Shown signs in, opens the page and posts
/// that form. Tests drop btnShow when the post must raise a grid event or Save instead of a new
/// Show.
/// </summary>
public class InterAccountTransferTests
{
    const string Page = "management/InterAccountTransfer.aspx";

    public InterAccountTransferTests()
    {
        Site.Sql("delete from Trans_AccountsLedger; delete from tbl_master_contact; delete from tbl_master_contactdpdetails");
        Site.Sql("insert into tbl_master_contact values ('CLT0000011', 'Asha Rao', 1), ('CLT0000012', 'Bala Iyer', 2), ('CLT0000013', 'Chitra Sen', 1)");
        // Net debit balances under SYSTM00001 are 1000 for CLT0000011, 700 - 200 = 500 for
        // CLT0000012 and -300 for CLT0000013, the last being a credit.
        Site.Sql(@"insert into Trans_AccountsLedger (AccountsLedger_TransactionDate, AccountsLedger_MainAccountID, AccountsLedger_SubAccountID,
            AccountsLedger_AmountDr, AccountsLedger_AmountCr, AccountsLedger_ExchangeSegmentID, AccountsLedger_CompanyID) values
            ('2026-04-10', 'SYSTM00001', 'CLT0000011', 1000, 0, 1, 'COR0000001'), ('2026-04-11', 'SYSTM00001', 'CLT0000012', 700, 200, 1, 'COR0000001'),
            ('2026-04-12', 'SYSTM00001', 'CLT0000013', 0, 300, 1, 'COR0000001')");
    }

    /// <summary>
    /// The defaults describe a valid transfer: a portion of 100, no residual account ("O" is the
    /// --Select-- entry), currency 1, target SYSTM00002 and a start amount of 0, with debit
    /// balances and all clients, groups and branches.
    /// </summary>
    static Dictionary<string, string> Form(string portion = "100", string residual = "O", string currency = "1", string target = "SYSTM00002", string start = "0") => new()
    {
        ["dtDate"] = "31-03-2027", ["dtTransferDate"] = "13-12-2026", ["cmbSourceAc"] = "SYSTM00001", ["cmbTargetAc"] = target,
        ["cmbResidualTargetAc"] = residual, ["cmbTargetCurrency"] = currency, ["txtSourceAmount"] = portion, ["txtStartAmount"] = start,
        ["DrCr"] = "radDebit", ["Clients"] = "rdbClientALL", ["ddlGroup"] = "0", ["Groups"] = "rdddlgrouptypeAll", ["Branches"] = "rdbranchAll",
        ["btnShow"] = "Show"
    };

    static Site Shown(Dictionary<string, string> form)
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        site.PostBack(form);
        return site;
    }

    [Fact]
    public void ShowsTheClientsOverTheStartAmountWithTheirBalancesAndTotal()
    {
        var site = Shown(Form());
        // AfterShow('a') is the answer to an accepted Show. Chitra Sen's credit balance is left
        // out, and the total is 1000 + 500.
        Assert.Contains("AfterShow('a');", site.Html);
        Assert.Contains("Asha Rao", site.Html);
        Assert.Contains("Bala Iyer", site.Html);
        Assert.DoesNotContain("Chitra Sen", site.Html);
        Assert.Contains(">1000.00<", site.Html);
        Assert.Contains(">500.00<", site.Html);
        Assert.Contains("1,500.00", site.Html);
        Assert.Contains("Clients - Trading Account Bal", site.Html);

        // Raising the start amount to 600 drops Bala Iyer's 500.
        site.PostBack(Form(start: "600"));
        Assert.Contains("Asha Rao", site.Html);
        Assert.DoesNotContain("Bala Iyer", site.Html);
    }

    [Fact]
    public void SortsDescendingThenAscending()
    {
        var site = Shown(Form());
        var form = Form(); form.Remove("btnShow");
        // The same Sort$Client event toggles the order: descending first, ascending on the repeat.
        site.PostBack(form, "grdDematProcessing", "Sort$Client");
        Assert.True(site.Html.IndexOf("Bala Iyer") < site.Html.IndexOf("Asha Rao"));
        site.PostBack(form, "grdDematProcessing", "Sort$Client");
        Assert.True(site.Html.IndexOf("Asha Rao") < site.Html.IndexOf("Bala Iyer"));
    }

    [Fact]
    public void SavePostsTheTransferAsJournalVouchers()
    {
        var site = Shown(Form());
        var form = Form(); form.Remove("btnShow");
        // Rows ctl02 and ctl03 are Asha Rao and Bala Iyer, and the typed amounts are what Save
        // moves for each ticked row.
        form["grdDematProcessing$ctl02$ChkDelivery"] = "on"; form["grdDematProcessing$ctl02$txtStock"] = "1000";
        form["grdDematProcessing$ctl03$ChkDelivery"] = "on"; form["grdDematProcessing$ctl03$txtStock"] = "200";
        form["btnSave"] = "Save";
        site.PostBack(form);
        Assert.Contains("alert('Transfer Successfully !!');", site.Html);
        // The two moved amounts give four JV rows dated on the transfer date, 13-12-2026. Among
        // them are 1000 debited to Asha Rao under SYSTM00002 and 200 credited to Bala Iyer under
        // SYSTM00001.
        Assert.Equal(4L, Site.Scalar("select count(*) from Trans_AccountsLedger where AccountsLedger_TransactionType = 'JV' and AccountsLedger_TransactionDate = '2026-12-13'"));
        Assert.Equal(1000m, Site.Scalar("select AccountsLedger_AmountDr from Trans_AccountsLedger where AccountsLedger_MainAccountID = 'SYSTM00002' and AccountsLedger_SubAccountID = 'CLT0000011'"));
        Assert.Equal(200m, Site.Scalar("select AccountsLedger_AmountCr from Trans_AccountsLedger where AccountsLedger_TransactionType = 'JV' and AccountsLedger_MainAccountID = 'SYSTM00001' and AccountsLedger_SubAccountID = 'CLT0000012'"));
        // The grid is shown again after saving: Asha Rao's balance is gone, and Bala Iyer's 500
        // less 200 leaves 300.00.
        Assert.DoesNotContain("Asha Rao", site.Html);
        Assert.Contains(">300.00<", site.Html);
    }

    [Fact]
    public void SaveConvertsIntoTheTargetCurrencyAndSplitsOffTheResidual()
    {
        // With a rate of 80 for currency 2 and a portion of 60, Asha Rao's 1000 splits into 600 /
        // 80 = 7.50 for the target and a residual of 400 / 80 = 5.00 for SYSTM00001.
        Site.Sql("delete from Master_CurrencyRate; insert into Master_CurrencyRate values (2, '2026-12-01', 80)");
        var site = Shown(Form(portion: "60", residual: "SYSTM00001", currency: "2"));
        var form = Form(portion: "60", residual: "SYSTM00001", currency: "2"); form.Remove("btnShow");
        form["grdDematProcessing$ctl02$ChkDelivery"] = "on"; form["grdDematProcessing$ctl02$txtStock"] = "1000";
        form["btnSave"] = "Save";
        site.PostBack(form);
        Assert.Equal(7.50m, Site.Scalar("select AccountsLedger_AmountDr from Trans_AccountsLedger where AccountsLedger_MainAccountID = 'SYSTM00002' and AccountsLedger_CurrencyID = 2"));
        Assert.Equal(5.00m, Site.Scalar("select AccountsLedger_AmountDr from Trans_AccountsLedger where AccountsLedger_MainAccountID = 'SYSTM00001' and AccountsLedger_CurrencyID = 2"));
    }

    /// <summary>
    /// Each row pairs one input the page rejects with the AfterShow code it answers. The inputs are
    /// a portion over 100, a fractional portion, a residual equal to the target, a portion of 50 in
    /// currency 1 with no residual account, and a target equal to the source.
    /// </summary>
    [Theory]
    [InlineData("150", "O", "2", "SYSTM00002", "c")]
    [InlineData("10.5", "O", "2", "SYSTM00002", "d")]
    [InlineData("50", "SYSTM00002", "2", "SYSTM00002", "e")]
    [InlineData("50", "O", "1", "SYSTM00002", "f")]
    [InlineData("100", "O", "1", "SYSTM00001", "g")]
    public void AfterShowRulesStopTheShow(string portion, string residual, string currency, string target, string code)
    {
        var site = Shown(Form(portion, residual, currency, target));
        Assert.Contains("AfterShow('" + code + "')", site.Html);
        Assert.DoesNotContain("Asha Rao", site.Html);
    }

    [Fact]
    public void SelectedClientsNarrowTheRows()
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        var form = Form(); form["Clients"] = "rdbClientSelected"; form.Remove("btnShow");
        // The last '|' part of the callback answer echoes the chosen client with its id quoted.
        // The choice carries over to the later Show on the same session, which then lists Bala
        // Iyer alone.
        Assert.Equal("Clients~'CLT0000012';Bala Iyer", site.Callback("__Page", "Clients~CLT0000012;Bala Iyer", form).Split('|').Last());
        Site.SignedIn(1).Get(Page);
        form["btnShow"] = "Show";
        site.PostBack(form);
        Assert.Contains("Bala Iyer", site.Html);
        Assert.DoesNotContain("Asha Rao", site.Html);
    }

    [Fact]
    public void ChangingTheSourceAccountRefillsTheTargetLists()
    {
        Site.Sql("delete from Master_MainAccount where MainAccount_AccountCode = 'BRKR00001'; insert into Master_MainAccount values ('BRKR00001', 'Brokers Payable', 'Brokers')");
        try
        {
            var site = Site.SignedIn(1);
            site.Get("management/InterAccountTransfer.aspx");
            Assert.Contains("<option selected=\"selected\" value=\"O\">--Select--</option>", site.Html);
            var form = Form(); form.Remove("btnShow"); form["cmbSourceAc"] = "BRKR00001";
            site.PostBack(form, "cmbSourceAc");
            var target = System.Text.RegularExpressions.Regex.Match(site.Html, "<select name=\"cmbTargetAc\".*?</select>", System.Text.RegularExpressions.RegexOptions.Singleline).Value;
            Assert.Contains("Brokers Payable", target);
            Assert.DoesNotContain("SYSTM00002", target);
            Assert.Contains("<option selected=\"selected\" value=\"O\">--Select--</option>", site.Html);
            // Changing the source keeps the --Select-- default selected and has the page run its
            // Page_Load script.
            Assert.Contains("<script language='JavaScript'>Page_Load();</script>", site.Html);
        }
        finally { Site.Sql("delete from Master_MainAccount where MainAccount_AccountCode = 'BRKR00001'"); }
    }
}
