/*
 * Covers trade file import both through Tradesiframe.aspx and by calling each format's database
 * procedure directly. Every test starts from the same reset tables and the three trades built by
 * Trades. Through the page, an import ends in an expiry, lock or error message, and the tests
 * check that nothing is stored and no copy of the file is left. Import writes the content to a
 * fixed file and calls the procedure in one transaction with a far expiry date. It takes the lock
 * message and reads each returned cursor before committing. The tests then check stored trades and
 * the returned tables.
 */
using Npgsql;
using System.Data;

public class TradeImportTests
{
    const string Page = "management/Tradesiframe.aspx";
    const string Header = "TradeNo,Symbol,Series,BuySell,Qty,Price,Client,TradeTime,OrderNo,Settlement\n";

    /// <summary>
    /// Leaves one client, CLT0000091, with UCC UCC001, and product 801 with short name INFY and
    /// series EQ. Only the trades naming UCC001 and INFY match these.
    /// </summary>
    public TradeImportTests()
    {
        Site.Sql("delete from Trans_ExchangeTrades; delete from Master_Settlements; delete from tbl_master_contact where cnt_internalId = 'CLT0000091'");
        Site.Sql("delete from Master_Equity; delete from Master_Products where Products_ID = 801");
        Site.Sql("insert into tbl_master_contact values ('CLT0000091', 'Known Trader', 1, 'UCC001')");
        Site.Sql("insert into Master_Products (Products_ID, Products_Name, Products_ShortName) values (801, 'Infosys', 'INFY'); insert into Master_Equity (Equity_ProductID, Equity_Series) values (801, 'EQ')");
    }

    /// <summary>
    /// Trade 1001 buys 10 INFY at 1500.50 and 1003 sells 4 at 1510, both for UCC001. Trade 1002
    /// sells 5 NEWCO at 20 for unknown UCC999, and 1001 and 1002 share settlement 2026235. Every
    /// comma is swapped for the delimiter.
    /// </summary>
    static string Trades(string date, string delimiter = ",") => string.Join("\n", new[]
    {
        "1001,INFY,EQ,1,10,1500.50,UCC001,{0} 09:15:01,5001,2026235",
        "1002,NEWCO,BE,2,5,20,UCC999,{0} 09:16:00,5002,2026235",
        "1003,INFY,EQ,2,4,1510,UCC001,{0} 10:01:00,5003,2026236"
    }.Select(l => string.Format(l, date).Replace(",", delimiter))) + "\n";

    static Site Picked(string format)
    {
        var site = Site.SignedIn(1);
        site.Get(Page);
        site.PostBack(new() { ["ddlFileList"] = format }, "ddlFileList");
        return site;
    }

    [Theory]
    [InlineData("1", "C_13579_TRD_10122026.csv", "C_memcode_TRD_DDMMYYYY.csv")]
    [InlineData("2", "10122026_13579_1_P.txt", "DDMMYYYY_memcode_1_P.txt")]
    [InlineData("14", "rts_trades.csv", "RTS Csv File")]
    public void ImportFromThePageEndsInTheExpiryMessage(string format, string file, string hint)
    {
        var site = Picked(format);
        Assert.Contains(hint, site.Html);
        // Format 2 takes a pipe-delimited file with no header row; the other formats take the
        // comma file with Header.
        var content = format != "2" ? Header + Trades("10 Dec 2026") : Trades("10 Dec 2026", "|");
        site.PostBackFile(new() { ["ddlFileList"] = format, ["BtnSave"] = "Import" }, "OFDSelectFile", file, content);
        // Through the page, each format stops at the expiry message for these 2026 trades. It
        // stores nothing and leaves no copy in TradeFiles.
        Assert.Contains("<span id=\"importstatus\">The product has expired", site.Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_ExchangeTrades"));
        Assert.False(File.Exists(Path.Combine(Site.ProjectRoot, "src/ExportFiles/TradeFiles", file)));
    }

    [Fact]
    public void FailedImportLeavesNoCopyOfTheFileAndTheUploadFolderIsNotServed()
    {
        var site = Picked("2");
        // An empty format 2 file makes the import fail. Neither the TradeFiles folder nor the
        // procedures' file folder keeps a copy.
        site.PostBackFile(new() { ["ddlFileList"] = "2", ["BtnSave"] = "Import" }, "OFDSelectFile", "10122026_13579_2_P.txt", "");
        Assert.Contains("Error importing. Please try again", site.Html);
        Assert.False(File.Exists(Path.Combine(Site.ProjectRoot, "src/ExportFiles/TradeFiles/10122026_13579_2_P.txt")));
        Assert.False(File.Exists("/var/lib/erp/sqlfiles/10122026_13579_2_P.txt"));

        var waiting = Path.Combine(Site.ProjectRoot, "src/ExportFiles/TradeFiles/waiting.csv");
        File.WriteAllText(waiting, Header);
        // A fresh Site that is not signed in requests a file placed in the upload folder, and the
        // header text must not come back. The finally block removes the file even when the
        // assertion fails.
        try { Assert.DoesNotContain("TradeNo", new Site().Get("ExportFiles/TradeFiles/waiting.csv")); }
        finally { File.Delete(waiting); }
    }

    [Fact]
    public void FileDatedOnOrBeforeTheLockDateGivesTheLockMessage()
    {
        var site = Picked("4");
        // Trades dated 01 Jan 1900 fall on the lock date the message names, so nothing is stored.
        site.PostBackFile(new() { ["ddlFileList"] = "4", ["BtnSave"] = "Import" }, "OFDSelectFile", "trade.txt", Trades("01 Jan 1900"));
        Assert.Contains("Trades up to 01-01-1900 are locked", site.Html);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_ExchangeTrades"));
    }

    /// <summary>Calls a format's procedure as the page does, but with a later expiry date; answers LockMsg and the tables.</summary>
    static (string LockMsg, List<DataTable> Tables) Import(string procedure, string content, string expireDate = "2099-12-31")
    {
        // Only the ODIN procedures take a Module argument, given here as InsertTradeData.
        var module = procedure.StartsWith("SP_INSUP_TradeODIN") ? "Module => 'InsertTradeData', " : "";
        // The same fixed file name serves every call, which relies on the assembly-wide ban on
        // parallel tests. The path is passed with backslashes in place of slashes.
        var path = "/var/lib/erp/sqlfiles/test_trades.txt";
        File.WriteAllText(path, content);
        using var c = new NpgsqlConnection(Site.Db);
        c.Open();
        using var tx = c.BeginTransaction();
        // LckTradeDate 1900-01-01 keeps the lock check from firing on the 2026 trades. ExpireDate
        // defaults to 2099-12-31, so only callers passing an earlier date reach the expiry check.
        var call = new NpgsqlCommand("select * from " + procedure + "(" + module + "ModifyUser => '1', ExcSegmt => 1, FilePath => @p, ExchangeTrades_CompanyID => 'COR0000001', LckTradeDate => '1900-01-01', ExpireDate => @e)", c, tx);
        call.Parameters.AddWithValue("p", path.Replace('/', '\\'));
        call.Parameters.AddWithValue("e", DateOnly.Parse(expireDate));
        // GetValues fills at most four columns: the lock message first, then up to three cursor
        // names.
        var row = new object[4];
        using (var r = call.ExecuteReader()) { r.Read(); r.GetValues(row); }
        var tables = new List<DataTable>();
        // Non-string values such as nulls are skipped. The list therefore holds only the cursors
        // actually returned, in column order, and tables[0] is whichever came first.
        foreach (var cursor in row.Skip(1).Where(v => v is string))
        {
            var t = new DataTable();
            // Each cursor is fetched on the same transaction before the commit, since PostgreSQL
            // closes such cursors when the transaction ends.
            using (var r = new NpgsqlCommand("fetch all from \"" + cursor + "\"", c, tx).ExecuteReader()) t.Load(r);
            tables.Add(t);
        }
        tx.Commit();
        // The file is deleted only when every step above succeeded.
        File.Delete(path);
        return (row[0] as string, tables);
    }

    [Fact]
    public void ImportBehindTheCheckStoresTradesAndAnswersUnknownClientsSummaryAndDate()
    {
        var (lockMsg, tables) = Import("Import_TradeNSECM_Neat", Trades("10 Dec 2026"));
        Assert.Null(lockMsg);
        Assert.Equal(3L, Site.Scalar("select count(*) from Trans_ExchangeTrades where ExchangeTrades_TradeDate::date = '2026-12-10' and ExchangeTrades_Segment = 1"));
        Assert.Equal(2L, Site.Scalar("select count(*) from Trans_ExchangeTrades where ExchangeTrades_CustomerID = 'CLT0000091' and ExchangeTrades_ProductID = 801"));
        // Only 1002's UCC999 has no client, so it is the one unknown UCC.
        Assert.Equal(new[] { "UCC999" }, tables[0].Rows.Cast<DataRow>().Select(r => (string)r["ExchangeTrades_CustomerUCC"]));
        var first = tables[1].Rows[0];
        Assert.Equal("2026235", first["Sett.No"]);
        // Settlement 2026235 holds 1001 and 1002. The buy is 10 × 1500.50 = 15005 and the sell is
        // 5 × 20 = 100, giving a net of 14905. 2026236 holds only 1003's sale of 4 × 1510 = 6040,
        // so its net is −6040.
        Assert.Equal(2L, first["Records"]);
        Assert.Equal(15005m, (decimal)first["Buy Obligation"]);
        Assert.Equal(100m, (decimal)first["Sell Obligation"]);
        Assert.Equal(14905m, (decimal)first["Net Obligation"]);
        Assert.Equal(-6040m, (decimal)tables[1].Rows[1]["Net Obligation"]);
        Assert.Equal(new DateTime(2026, 12, 10), tables[2].Rows[0]["TradeDate"]);

        using var c = new NpgsqlConnection(Site.Db);
        c.Open();
        var missing = new DataTable();
        // NEWCO matches no product, so trade 1002 is the one listed with a null product id.
        missing.Load(new NpgsqlCommand("select * from SP_SelectTradeProduct('SelectNullPId', 1, '2026-12-10')", c).ExecuteReader());
        Assert.Equal("NEWCO", missing.Rows.Cast<DataRow>().Single()["exchangetrades_securitysymbol"]);
    }

    [Fact]
    public void SettlementNumberTwiceInTheMasterGivesTheDuplicateTableAndStoresNothing()
    {
        // 2026235 appears twice, with suffixes N and T, while 2026236 appears once. Only 2026235
        // is reported, and the whole file is refused.
        Site.Sql("insert into Master_Settlements (Settlements_Number, Settlements_TypeSuffix) values ('2026235', 'N'), ('2026235', 'T'), ('2026236', 'N')");
        var (lockMsg, tables) = Import("Import_TradeNSECM_CSV", Header + Trades("10 Dec 2026"));
        Assert.Null(lockMsg);
        Assert.Equal("Settlements_Number", tables[0].Columns[0].ColumnName);
        Assert.Equal("2026235", tables[0].Rows.Cast<DataRow>().Single()[0]);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_ExchangeTrades"));
    }

    [Fact]
    public void OdinFileGoesThroughTheCheckThenTheImport()
    {
        var (lockMsg, tables) = Import("SP_INSUP_TradeODINCHECK", Trades("10 Dec 2026"));
        Assert.Null(lockMsg);
        // The check reports 0 imported and stores nothing; the ODIN import afterwards stores all
        // three trades.
        Assert.Equal(0L, tables[0].Rows[0]["Imported"]);
        Assert.Null(Import("SP_INSUP_TradeODIN", Trades("10 Dec 2026")).LockMsg);
        Assert.Equal(3L, Site.Scalar("select count(*) from Trans_ExchangeTrades where ExchangeTrades_TradeDate::date = '2026-12-10'"));
    }

    [Theory]
    [InlineData("Import_TradeNSECM_Neat", "1004,INFY,EQ,1,10,1500,UCC001\n", "2099-12-31", "A trade of the file has no readable date and time")]
    [InlineData("Import_TradeNSECM_Neat", "1004,INFY,EQ,1,10,1500,UCC001,08 Dec 2026 09:15:00,5004,2026236\n", "2026-12-06", "The product has expired: trades after 06-12-2026")]
    [InlineData("SP_INSUP_TradeODINCHECK", "1004,INFY,EQ,1,10,1500,UCC001,08 Dec 2026 09:15:00,5004,2026236\n", "2026-12-06", "The product has expired: trades after 06-12-2026")]
    public void UnreadableTradeTimeOrTradesPastTheExpiryDateGiveALockMessageAndStoreNothing(string procedure, string extraLine, string expireDate, string message)
    {
        // The three 05 Dec trades pass, so the extra line alone decides the message, and one bad
        // line stops the whole file. A line without time fields gives the unreadable message; an
        // 08 Dec trade against a 06 Dec expiry gives the expiry message.
        var (lockMsg, _) = Import(procedure, Trades("05 Dec 2026") + extraLine, expireDate);
        Assert.StartsWith(message, lockMsg);
        Assert.Equal(0L, Site.Scalar("select count(*) from Trans_ExchangeTrades"));
    }
}
