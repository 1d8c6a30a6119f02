/// <summary>
/// Checks the CDSL client general-details page, its answer to an unknown BOID or a signed-out
/// visit, and the CDSL client type-ahead list, all against one seeded client row.
/// </summary>
public class CdslClientTests
{
    const string Boid = "1203320000099901";

    public CdslClientTests()
    {
        // Replaces only this client's row, so each test sees one client under the fixed BOID.
        Site.Sql("delete from master_cdslclients where cdslclients_boid = @b", ("b", Boid));
        Site.Sql("insert into master_cdslclients values (@b, '00099901', 'Zubin Mehta Test', 'ZZZPM1234Q', 'Active', '2021-03-04')", ("b", Boid));
    }

    [Fact]
    public void ShowsTheChosenClientsGeneralDetails()
    {
        var site = Site.SignedIn(2);
        var html = site.Get("management/CdslClient_general.aspx?id=" + Boid);
        Assert.Contains("Zubin Mehta Test", html);
        Assert.Contains("00099901", html);
        // The seeded date 2021-03-04 must come back as day-month-year.
        Assert.Contains("04-03-2021", html);
        Assert.DoesNotContain("SignOff();", html);
    }

    [Fact]
    public void UnknownBoidOpensWithNoClient()
    {
        var site = Site.SignedIn(2);
        var html = site.Get("management/CdslClient_general.aspx?id=9999999999999999");
        Assert.Contains("No client found.", html);
        Assert.DoesNotContain("Zubin Mehta Test", html);
    }

    [Fact]
    public void SignedOutVisitorIsSentToSignIn()
    {
        var html = new Site().Get("management/CdslClient_general.aspx?id=" + Boid);
        Assert.Contains("<script>SignOff();</script>", html);
    }

    [Fact]
    public void TypeAheadOffersTheCdslClientWithItsBoid()
    {
        // Asked without signing in. Each match is one "BOID;name" line ending in a newline, and no
        // match gives an empty answer.
        var answer = new Site().Get("AjaxList.ashx?list=CDSLClientNames&text=Zubin");
        Assert.Equal(Boid + ";Zubin Mehta Test\n", answer);
        Assert.Equal("", new Site().Get("AjaxList.ashx?list=CDSLClientNames&text=Qqqq"));
    }
}
