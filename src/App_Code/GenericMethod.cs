using System;
using System.Web;

/// <summary>Page set-up shared by the pages, and the query texts of the type-ahead lists.</summary>
public class GenericMethod
{
    public enum WhichCall { Modify }

    /// <summary>The page's access check.</summary>
    public void PageInitializer(WhichCall call, string[] pageAuthorities)
    {
        new DBEngine(string.Empty).Call_CheckPageaccessebility(HttpContext.Current.Request.Url.ToString());
    }

    public DateTime GetDate()
    {
        return new DBEngine(string.Empty).GetDate();
    }

    /// <summary>
    /// The query text that CallAjax('GenericAjaxList') takes for the segment's underlying assets: id in the
    /// first column, name in the second, @text the typed letters. It stands in a script string: no quotes.
    /// </summary>
    public string GetUnderLyingAssets(string kind, int exchangeSegmentId)
    {
        return "select top 10 Products_ID, rtrim(Products_Name) from Master_Products where Products_ExchangeSegmentID = "
            + exchangeSegmentId + " and Products_Name like @text order by Products_Name";
    }

    /// <summary>The query text that CallAjax('GenericAjaxList') takes for the exchanges.</summary>
    public string GetExchangesDetail()
    {
        return "select top 10 Exchange_id, rtrim(Exchange_shortname) from Master_Exchange where Exchange_shortname like @text order by Exchange_shortname";
    }
}
