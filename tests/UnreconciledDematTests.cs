/// <summary>
/// Checks the unreconciled demat page, whose customer and product grids sum quantities of segment 1
/// transactions with IsReconciled 0. It also covers the page's filter row callbacks, its answer
/// once the session is gone, and what a user signed in to another segment gets.
/// </summary>
public class UnreconciledDematTests
{
    const string Page = "management/frm_UnreconciledDematTransactions_Show.aspx";

    /// <summary>
    /// Three of the five rows are unreconciled. CLT0000001 sums 10 + 5 = 15, and CLT0000002 shows
    /// only 7 because its 100 is reconciled. INE001A01036 sums 10 + 7 = 17, while CLT0000003 and
    /// INE009A01021 have only reconciled rows and must not appear.
    /// </summary>
    public UnreconciledDematTests()
    {
        Site.Sql("delete from trans_demattransactions where DematTransactions_ExchangeSegmentID = 1");
        Site.Sql(@"insert into trans_demattransactions (DematTransactions_Date, DematTransactions_ExchangeSegmentID, DematTransactions_CustomerID,
            DematTransactions_ISIN, DematTransactions_Quantity, DematTransactions_IsReconciled) values
            (now(), 1, 'CLT0000001', 'INE001A01036', 10, 0), (now(), 1, 'CLT0000001', 'INE002A01018', 5, 0),
            (now(), 1, 'CLT0000002', 'INE001A01036', 7, 0), (now(), 1, 'CLT0000002', 'INE001A01036', 100, 1),
            (now(), 1, 'CLT0000003', 'INE009A01021', 40, 1)");
    }

    [Fact]
    public void ShowsUnreconciledTransactionsSummedPerCustomerAndProduct()
    {
        var site = Site.SignedIn(1);
        var html = site.Get(Page);
        Assert.Contains("<td>CLT0000001</td><td>15.0000</td>", html);
        Assert.Contains("<td>CLT0000002</td><td>7.0000</td>", html);
        Assert.Contains("<td>INE001A01036</td><td>17.0000</td>", html);
        Assert.Contains("<td>INE002A01018</td><td>5.0000</td>", html);
        Assert.DoesNotContain("CLT0000003", html);
        Assert.DoesNotContain("INE009A01021", html);
        Assert.Contains("pageload();", html);
    }

    [Fact]
    public void FilterRowNarrowsTheRowsAndAllRecordsShowsThemAgain()
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        // An argument ending in s brings the filter row and its inputs into the grid.
        var shown = site.Callback("gridCustomer", "Ccust~s", new() { ["gridCustomer$ShowFilterRow"] = "0" });
        Assert.Contains("name=\"gridCustomer$Filter0\"", shown);

        // The F callback applies the posted filter, so 0002 in the customer column keeps only
        // CLT0000002.
        var filtered = site.Callback("gridCustomer", "F", new() { ["gridCustomer$ShowFilterRow"] = "1", ["gridCustomer$Filter0"] = "0002", ["gridCustomer$Filter1"] = "" });
        Assert.Contains("CLT0000002", filtered);
        Assert.DoesNotContain("CLT0000001", filtered);

        // Ccust~All brings every row back even though Filter0 is still posted as 0002.
        var all = site.Callback("gridCustomer", "Ccust~All", new() { ["gridCustomer$ShowFilterRow"] = "1", ["gridCustomer$Filter0"] = "0002" });
        Assert.Contains("CLT0000001", all);
        Assert.Contains("CLT0000002", all);

        var products = site.Callback("gridProduct", "Cprod~s", new() { ["gridProduct$ShowFilterRow"] = "0" });
        Assert.Contains("name=\"gridProduct$Filter0\"", products);
        Assert.Contains("INE002A01018", products);
    }

    [Fact]
    public void CallbackAfterTheSessionHasEndedAnswersWithoutRows()
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        site.ForgetSession();
        var answer = site.Callback("gridCustomer", "Ccust~s", new() { ["gridCustomer$ShowFilterRow"] = "0" });
        // With the session gone, the answer starts with 0| and holds no rows.
        Assert.StartsWith("0|", answer);
        Assert.DoesNotContain("CLT0000001", answer);
    }

    [Fact]
    public void UserWhoseSegmentMenuLacksThePageIsTurnedAway()
    {
        Site.Sql("delete from tbl_master_companyExchange where exch_internalId = 9; delete from tbl_master_segment where seg_id = 9");
        // Segment 9, MCX-COMM, is set up afresh; a user signed in to it gets the sign-in page
        // instead of the grids.
        Site.Sql("insert into tbl_master_segment values (9, 'MCX-COMM'); insert into tbl_master_companyExchange values (9, 'COR0000001', 'EXC0000001', 'COMM', 'MCX-COMM', '99999')");
        var site = Site.SignedIn(9);
        var html = site.Get(Page);
        Assert.Contains("Sign in", html);
        Assert.DoesNotContain("Unreconciled Demat Transactions", html);
    }
}
