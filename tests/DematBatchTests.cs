/// <summary>
/// Exercises the batch page for one export day: listing the batches exported on a date, cancelling
/// them, cancelling them onto a new transaction date, deleting them and downloading their export
/// file. Each test first posts Show for 10-12-2026 and then acts on grid rows by their ctl02 and
/// ctl03 names, in the order the grid lists the batches.
/// </summary>
public class DematBatchTests
{
    const string Page = "management/batch_cancel_nsecm.aspx";

    public DematBatchTests()
    {
        // Seeds five transactions of 2026-12-09. B001 has two unreconciled rows into account 11
        // (POA Pool), B002 has two rows out of account 12, one of them reconciled, and B003 has
        // one reconciled row.
        Site.Sql("delete from trans_demattransactions; delete from trans_exportfiles; delete from master_dpaccounts where DPAccounts_ID in (11, 12)");
        Site.Sql("insert into master_dpaccounts (DPAccounts_ID, DPACCounts_ShortName) values (11, 'POA Pool'), (12, 'Main Pool')");
        Site.Sql(@"insert into trans_demattransactions (DematTransactions_Date, DematTransactions_ExchangeSegmentID, DematTransactions_CustomerID,
            DematTransactions_ISIN, DematTransactions_Quantity, DematTransactions_ownAccountS, DematTransactions_ownAccountT,
            DematTransactions_BatchNumber, DematTransactions_BatchExportDate, DematTransactions_Slipnumber, DematTransactions_Remarks, DematTransactions_IsReconciled) values
            ('2026-12-09', 2, 'CLT0000001', 'INE001A01036', 10, null, 11, 'B001', '2026-12-10 09:30', 'S1', 'POA transfer', 0),
            ('2026-12-09', 2, 'CLT0000002', 'INE001A01036', 20, null, 11, 'B001', '2026-12-10 09:30', 'S2', 'POA transfer', 0),
            ('2026-12-09', 2, 'CLT0000001', 'INE002A01018', 5, 12, null, 'B002', '2026-12-10 11:00', 'S3', 'delivery out', 0),
            ('2026-12-09', 2, 'CLT0000003', 'INE002A01018', 6, 12, null, 'B002', '2026-12-10 11:00', 'S4', 'delivery out', 1),
            ('2026-12-09', 2, 'CLT0000003', 'INE002A01018', 7, 12, null, 'B003', '2026-12-10 12:00', 'S5', 'delivery out', 1)");
    }

    static Site Shown()
    {
        var site = Site.SignedIn(2);
        site.Get(Page);
        // Show reads the date as day-month-year, so 10-12-2026 finds the batches exported on
        // 2026-12-10.
        site.PostBack(new() { ["dtexec"] = "10-12-2026", ["Button1"] = "Show" });
        return site;
    }

    static long Count(string where) => (long)Site.Scalar("select count(*) from trans_demattransactions where " + where);

    [Fact]
    public void ListsTheDaysBatchesAndCancelsThePoaOne()
    {
        var site = Shown();
        Assert.Contains("<td>B001</td>", site.Html);
        Assert.Contains("<td>B002</td>", site.Html);
        Assert.Contains("9:30:00 AM", site.Html);
        Assert.Contains("POA Pool", site.Html);
        // Ticking the first row cancels B001. This clears the batch number, export date and slip
        // number of both its rows and drops it from the grid, while the three rows of B002 and
        // B003 keep their batch numbers.
        site.PostBack(new() { ["dtexec"] = "10-12-2026", ["gridSummary$ctl02$chb1"] = "on", ["cmdcancel"] = "Cancel Batch" });
        Assert.Contains("alert('Batch cancelled successfully.')", site.Html);
        Assert.DoesNotContain("<td>B001</td>", site.Html);
        Assert.Equal(2, Count("DematTransactions_CustomerID in ('CLT0000001', 'CLT0000002') and DematTransactions_ISIN = 'INE001A01036' and DematTransactions_BatchNumber is null and DematTransactions_BatchExportDate is null and DematTransactions_Slipnumber is null"));
        Assert.Equal(3, Count("DematTransactions_BatchNumber is not null"));
    }

    [Fact]
    public void CancelsAndMovesABatchToANewDate()
    {
        var site = Shown();
        // Save is refused when no batch is ticked. With the second row (B002) ticked, both of its
        // rows, the reconciled one included, lose their batch and slip numbers and move to
        // 2026-12-15, while B001 keeps its date.
        site.PostBack(new() { ["dtexec"] = "10-12-2026", ["ASPxDtDate"] = "15-12-2026", ["btnSaveDate"] = "Save" });
        Assert.Contains("alert('Please select any batch.')", site.Html);
        site.PostBack(new() { ["dtexec"] = "10-12-2026", ["ASPxDtDate"] = "15-12-2026", ["gridSummary$ctl03$chb1"] = "on", ["btnSaveDate"] = "Save" });
        Assert.Contains("Batch cancelled and date updated successfully.", site.Html);
        Assert.Equal(2, Count("DematTransactions_Slipnumber is null and DematTransactions_BatchNumber is null and DematTransactions_Date = '2026-12-15'"));
        Assert.Equal(2, Count("DematTransactions_BatchNumber = 'B001' and DematTransactions_Date = '2026-12-09'"));
    }

    [Fact]
    public void DeleteAsksDeletesAtOnceOrRefuses()
    {
        var site = Shown();
        // Delete on B002, which has one reconciled row out of two, first answers with the
        // DeleteConf script, and the btnDelete post then leaves one B002 row. B001, with no
        // reconciled row, is deleted at once without asking.
        site.PostBack(new() { ["dtexec"] = "10-12-2026" }, "gridSummary$ctl03$lnkDelete");
        Assert.Contains("<script>DeleteConf();</script>", site.Html);
        site.PostBack(new() { ["dtexec"] = "10-12-2026", ["btnDelete"] = "" });
        Assert.Contains("Successfully deleted", site.Html);
        Assert.Equal(1, Count("DematTransactions_BatchNumber = 'B002'"));

        site.PostBack(new() { ["dtexec"] = "10-12-2026" }, "gridSummary$ctl02$lnkDelete");
        Assert.Contains("Successfully deleted", site.Html);
        Assert.Equal(0, Count("DematTransactions_BatchNumber = 'B001'"));

        // After a fresh Show, B003, whose only row is reconciled, is the second row, and its
        // delete is refused.
        site = Shown();
        Assert.Contains("<td>B003</td>", site.Html);
        site.PostBack(new() { ["dtexec"] = "10-12-2026" }, "gridSummary$ctl03$lnkDelete");
        Assert.Contains("alert('This Batch cannot be deleted')", site.Html);
        Assert.Equal(1, Count("DematTransactions_BatchNumber = 'B003'"));
    }

    [Fact]
    public void SaveLinkDownloadsTheBatchFileOrSaysItIsMissing()
    {
        // Registers B001 against a file written under the export folder and B002 against a name
        // with no file, so one link downloads and the other alerts. The finally block removes the
        // written file.
        var file = Path.Combine(Site.ProjectRoot, "src/ExportFiles/DematBatch/B001_test.txt");
        File.WriteAllText(file, "batch B001 contents");
        Site.Sql("insert into trans_exportfiles (ExportFiles_segment, ExportFiles_BatchNumber, ExportFiles_type, ExportFiles_Name) values (2, 'B001', 'Demat Batch', 'B001_test.txt'), (2, 'B002', 'Demat Batch', 'gone.txt')");
        try
        {
            var site = Shown();
            var download = site.PostBackRaw(new() { ["dtexec"] = "10-12-2026" }, "gridSummary$ctl02$lnkSaveFile");
            // The Content-Disposition header is read from the content headers, or from the
            // response headers when it is absent there.
            Assert.Contains("attachment", download.Content.Headers.ContentDisposition?.ToString() ?? string.Join(",", download.Headers.GetValues("Content-Disposition")));
            Assert.Equal("batch B001 contents", download.Content.ReadAsStringAsync().Result);
            site.PostBack(new() { ["dtexec"] = "10-12-2026" }, "gridSummary$ctl03$lnkSaveFile");
            Assert.Contains("alert('File not exists!');", site.Html);
        }
        finally { File.Delete(file); }
    }
}
