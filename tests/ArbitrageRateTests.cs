/*
 * Drives the arbitrage-rate page end to end through Site. The constructor empties and reseeds the
 * exchange, product and rate tables, then looks up the new ids. Each test signs in, loads the page
 * and posts a form built by Rate, then checks the alert script in the reply and the rows in
 * Trans_IntArbRates. xUnit builds a new instance for each test, so every test starts from this
 * reset.
 */
using System.Text.RegularExpressions;

public class ArbitrageRateTests
{
    const string AddPage = "management/frm_ArbitrageRates_Int.aspx?id=Add";
    readonly int asset, nse, bse;

    public ArbitrageRateTests()
    {
        Site.Sql("delete from Trans_IntArbRates; delete from Master_Equity; delete from Master_Products; delete from Master_Exchange");
        Site.Sql("insert into Master_Exchange (Exchange_shortname) values ('NSE'), ('BSE'); insert into Master_Products (Products_Name, Products_ShortName, Products_ExchangeSegmentID) values ('Nifty Index', 'NIFTY', 1), ('Nifty Other Segment', 'NIFTY2', 3)");
        // The ids are looked up rather than assumed because deleting rows does not restart
        // identity values.
        asset = Convert.ToInt32(Site.Scalar("select Products_ID from Master_Products where Products_ShortName = 'NIFTY'"));
        nse = Convert.ToInt32(Site.Scalar("select Exchange_id from Master_Exchange where Exchange_shortname = 'NSE'"));
        bse = Convert.ToInt32(Site.Scalar("select Exchange_id from Master_Exchange where Exchange_shortname = 'BSE'"));
    }

    /// <summary>
    /// Dates are posted as day-month-year, and the first test checks that they are stored as
    /// 2026-12-12 and 2026-12-31. The hidden fields carry the ids that the type-ahead would fill
    /// in.
    /// </summary>
    Dictionary<string, string> Rate(string rate, string assetId) => new()
    {
        ["dtDate"] = "12-12-2026", ["txtasset"] = "Nifty Index", ["txtasset_hidden"] = assetId,
        ["txtexchangefrom"] = "NSE", ["txtexchangefrom_hidden"] = nse.ToString(), ["txtexchangeto"] = "BSE", ["txtexchangeto_hidden"] = bse.ToString(),
        ["dtExFrom"] = "24-12-2026", ["dtExTo"] = "31-12-2026", ["txtRate"] = rate, ["txtHChrg"] = "0.5", ["txtPrm"] = "1", ["txtFPrm"] = "2", ["btnYes"] = "Save"
    };

    [Fact]
    public void AddsARatePickedWithTheTypeAheadWithTheSessionsSegmentAndUser()
    {
        var site = Site.SignedIn(1);
        var html = site.Get(AddPage);
        // This takes the fourth CallAjax argument from the asset box's onkeyup attribute, where it
        // is HTML-encoded with &#39; quotes.
        var query = WebUtility(Regex.Match(html, "id=\"txtasset\"[^>]*onkeyup=\"CallAjax\\(this,&#39;GenericAjaxList&#39;,event,&#39;([^\"]*)&#39;\\)\"").Groups[1].Value);
        // The page's own query is replayed through a separate Site. The single expected line shows
        // that it lists only NIFTY in segment 1 and leaves out NIFTY2 in segment 3.
        Assert.Equal(asset + ";Nifty Index\n", new Site().Get("AjaxList.ashx?list=GenericAjaxList&text=Nif&query=" + Uri.EscapeDataString(query)));
        var exchanges = WebUtility(Regex.Match(html, "id=\"txtexchangefrom\"[^>]*onkeyup=\"CallAjax\\(this,&#39;GenericAjaxList&#39;,event,&#39;([^\"]*)&#39;\\)\"").Groups[1].Value);
        Assert.Equal(bse + ";BSE\n", new Site().Get("AjaxList.ashx?list=GenericAjaxList&text=B&query=" + Uri.EscapeDataString(exchanges)));

        site.PostBack(Rate("12.5", asset.ToString()));
        Assert.Contains("alert('Successfully Saved');", site.Html);
        // Scalar returns the count as a long, and the named parameters are passed as name-value
        // tuples.
        Assert.Equal(1L, Site.Scalar(@"select count(*) from Trans_IntArbRates where IntArbRates_AssetID = @a and IntArbRates_ExchangeFrom = @f
            and IntArbRates_ExchangeTo = @t and IntArbRates_Date = '2026-12-12' and IntArbRates_ExpiryTo = '2026-12-31' and IntArbRates_Rate = 12.5
            and IntArbRates_ExchangeSegmentID = 1 and IntArbRates_CreateUser = 1", ("a", asset), ("f", nse), ("t", bse)));
    }

    /// <summary>
    /// This undoes HTML encoding in attribute values, such as the &amp;#39; around each CallAjax
    /// argument.
    /// </summary>
    static string WebUtility(string s) => System.Net.WebUtility.HtmlDecode(s);

    [Fact]
    public void AddingTheSameRateAgainIsRefused()
    {
        var site = Site.SignedIn(1);
        site.Get(AddPage);
        site.PostBack(Rate("12.5", asset.ToString()));
        // A fresh session and page load make the second post a new add rather than a second
        // postback of the saved page.
        site = Site.SignedIn(1);
        site.Get(AddPage);
        // The rate differs from the first save, yet the save is still refused, so the duplicate
        // check does not depend on the rate.
        site.PostBack(Rate("13", asset.ToString()));
        Assert.Contains("alert('Data Can not Save. Asset Already Exist!!!');", site.Html);
        Assert.Equal(1L, Site.Scalar("select count(*) from Trans_IntArbRates"));
    }

    [Fact]
    public void EditsASavedRate()
    {
        Site.Sql(@"insert into Trans_IntArbRates (IntArbRates_Date, IntArbRates_AssetID, IntArbRates_ExchangeFrom, IntArbRates_ExchangeTo,
            IntArbRates_ExpiryFrom, IntArbRates_ExpiryTo, IntArbRates_Rate, IntArbRates_HChrg, IntArbRates_Prm, IntArbRates_FPrm, IntArbRates_ExchangeSegmentID)
            values ('2026-12-12', @a, @f, @t, '2026-12-24', '2026-12-31', 9.25, 0.5, 1, 2, 1)", ("a", asset), ("f", nse), ("t", bse));
        var id = Site.Scalar("select IntArbRates_ID from Trans_IntArbRates").ToString();
        var site = Site.SignedIn(1);
        site.Get("management/frm_ArbitrageRates_Int.aspx?id=" + id);
        Assert.Equal("Nifty Index [NIFTY]", site.Field("txtasset"));
        Assert.Equal("NSE", site.Field("txtexchangefrom"));
        Assert.Equal(bse.ToString(), site.Field("txtexchangeto_hidden"));
        Assert.Equal("31-12-2026", site.Field("dtExTo"));
        // The stored 9.25 comes back formatted with four decimal places.
        Assert.Equal("9.2500", site.Field("txtRate"));
        var form = Rate("10.75", site.Field("txtasset_hidden"));
        form["txtasset"] = site.Field("txtasset");
        site.PostBack(form);
        Assert.Contains("alert('Successfully Saved');", site.Html);
        Assert.Equal(10.75m, Site.Scalar("select IntArbRates_Rate from Trans_IntArbRates where IntArbRates_ID = " + id));
    }

    [Fact]
    public void InvalidInputIsRefusedAndCloseClosesTheWindow()
    {
        var site = Site.SignedIn(1);
        site.Get(AddPage);
        // A non-numeric asset id and, below, an empty one are both refused, and the count check
        // afterwards shows that neither was saved.
        site.PostBack(Rate("12.5", "No Record Found"));
        Assert.Contains("alert('Please Enter Valid Data. Any Input value is wrong please reenter it and save.');", site.Html);
        site.PostBack(Rate("12.5", ""));
        Assert.Contains("Please Enter Valid Data.", site.Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_IntArbRates"));
        // Only the Close button is posted, and the reply closes the parent's edit window.
        site.PostBack(new() { ["btnNo"] = "Close" });
        Assert.Contains("<script>parent.editwin.close();</script>", site.Html);
    }
}
