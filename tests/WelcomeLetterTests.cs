/// <summary>
/// Checks that a signed-in user gets the welcome letter page, with the site script and its height()
/// call.
/// </summary>
public class WelcomeLetterTests
{
    [Fact]
    public void SignedInUserOpensTheWelcomeLetter()
    {
        var site = Site.SignedIn();
        var html = site.Get("management/frm_WelcomeLetter.aspx");
        Assert.Contains("Welcome Letter", html);
        Assert.Contains("src=\"../js/site.js\"", html);
        Assert.Contains("height();", html);
    }
}
