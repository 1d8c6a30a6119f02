/// <summary>
/// Checks the Yes/No prompt of the trades page. The prompt adds products that exchange trades name
/// but the product master lacks, taking their details from the pipe-separated security file on the
/// server. The constructor rewrites that file and seeds two NEWCO trades with no product, plus the
/// companies they can link to.
/// </summary>
public class SecurityFileTests
{
    const string Page = "management/Tradesiframe.aspx";
    const string SecurityFile = "/var/lib/erp/sqlfiles/security.txt";

    public SecurityFileTests()
    {
        Site.Sql("delete from Trans_ExchangeTrades; delete from Master_Equity; delete from Master_Products where Products_ShortName in ('NEWCO', 'OTHERCO'); delete from Master_Companies");
        Site.Sql("insert into Master_Companies (Company_Name) values ('Some Issuer'), ('New Company Ltd')");
        Site.Sql(@"insert into Trans_ExchangeTrades (ExchangeTrades_CompanyID, ExchangeTrades_Segment, ExchangeTrades_TradeNumber, ExchangeTrades_SecuritySymbol,
            ExchangeTrades_SecuritySeries, ExchangeTrades_BuySell, ExchangeTrades_Quantity, ExchangeTrades_Price, ExchangeTrades_TradeDate) values
            ('COR0000001', 1, '2001', 'NEWCO', 'BE', 'B', 5, 20, '2026-12-10 09:15'), ('COR0000001', 1, '2002', 'NEWCO', 'BE', 'S', 2, 21, '2026-12-10 09:20')");
        // OTHERCO is in the file but has no trades, so it must not be added.
        File.WriteAllText(SecurityFile, "11|OTHERCO|EQ|Other Co Ltd|INE000X01011|1000|1|946684800|946684800\n"
            + "22|NEWCO|EQ|New Company Ltd|INE123A01016|500|25|946684800|946684800\n");
    }

    [Fact]
    public void YesAddsTheMissingProductFromTheSecurityFile()
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        site.PostBack(new() { ["ddlFileList"] = "0", ["hdnDate"] = "2026-12-10", ["btnYes"] = "Yes" });
        Assert.Contains("<span id=\"importstatus\">Data Updated Successfully</span>", site.Html);
        Assert.Contains("id=\"trYesNo\" style=\"display:none;\"", site.Html);
        var company = Site.Scalar("select Company_ID from Master_Companies where Company_Name = 'New Company Ltd'");
        // The NEWCO line's ticker 22, series EQ, name, ISIN and lot 25 are stored as they stand,
        // and its 500 is stored as face value 5. The product is tied to the company row named New
        // Company Ltd.
        Assert.Equal(1L, Site.Scalar(@"select count(*) from Master_Products p join Master_Equity e on e.Equity_ProductID = p.Products_ID
            where p.Products_ShortName = 'NEWCO' and p.Products_Name = 'New Company Ltd' and p.Products_ISIN = 'INE123A01016' and e.Equity_Series = 'EQ'
            and e.Equity_FaceValue = 5 and e.Equity_TradingLot = 25 and e.Equity_ListingDate = '2009-12-31' and e.Equity_TickerCode = '22'
            and p.Products_CompanyID = @c", ("c", company)));
        // Both seeded trades are then linked to the new product.
        Assert.Equal(2L, Site.Scalar("select count(*) from Trans_ExchangeTrades t join Master_Products p on p.Products_ID = t.ExchangeTrades_ProductID where p.Products_ShortName = 'NEWCO'"));
        Assert.Equal(0L, Site.Scalar("select count(*) from Master_Products where Products_ShortName = 'OTHERCO'"));
    }

    [Fact]
    public void NoClearsTheMessageAndHidesTheRow()
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        // No adds nothing: the status text is emptied and the Yes/No row is hidden.
        site.PostBack(new() { ["ddlFileList"] = "0", ["btnNo"] = "No" });
        Assert.Contains("<span id=\"importstatus\"></span>", site.Html);
        Assert.Contains("id=\"trYesNo\" style=\"display:none;\"", site.Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Master_Products where Products_ShortName = 'NEWCO'"));
    }
}
