/// <summary>
/// Drives the slip-cancelling page method against a seeded slip table and checks both its JSON
/// answers and the statuses left in the rows. Each range string joins the DP id, account, slip
/// type, first slip, last slip and reason with tildes, and a "d" of "0" marks success.
/// </summary>
public class CancelSlipTests
{
    const string Page = "management/frm_CancelSlip.aspx";

    public CancelSlipTests()
    {
        // xUnit builds a new instance for each test, so every test starts from the same ten
        // A-prefixed slips of account 00011111 (5 marked U, 6 marked P, the rest I) plus slip 101,
        // with no prefix, on account 00022222.
        Site.Sql("delete from Master_DPSlipsIssue");
        Site.Sql(@"insert into Master_DPSlipsIssue (DPSlipsIssue_DPID, DPSlipsIssue_SlipType, DPSlipsIssue_SlipNoPrefix, DPSlipsIssue_SlipNo,
            DPSlipsIssue_AccountID, DPSlipsIssue_Status)
            select '12033200', 'DIS', 'A', n, '00011111', case n when 5 then 'U' when 6 then 'P' else 'I' end from generate_series(1, 10) n;
            insert into Master_DPSlipsIssue (DPSlipsIssue_DPID, DPSlipsIssue_SlipType, DPSlipsIssue_SlipNoPrefix, DPSlipsIssue_SlipNo,
            DPSlipsIssue_AccountID, DPSlipsIssue_Status) values ('12033200', 'DIS', null, 101, '00022222', 'I')");
    }

    static string Cancel(string range) =>
        Site.SignedIn(2).PageMethod(Page, "CancelSlip", "{\"slipRange\":\"" + range + "\"}");

    static object Status(int slip) =>
        Site.Scalar("select DPSlipsIssue_Status from Master_DPSlipsIssue where DPSlipsIssue_SlipNo = @n", ("n", slip));

    [Fact]
    public void CancelsARangeOfUnusedSlips()
    {
        Assert.Contains("\"d\":\"0\"", Cancel("12033200~00011111~DIS~A1~A4~lost"));
        Assert.Equal(4L, Site.Scalar("select count(*) from Master_DPSlipsIssue where DPSlipsIssue_Status = 'C' and DPSlipsIssue_CancelReason = 'lost'"));
        Assert.Equal("I", Status(7));
    }

    [Fact]
    public void MixedRangeNamesUsedPartlyUsedAndNotIssuedSlipsAndCancelsTheRest()
    {
        // Range A3..A12 cancels 3, 4 and 7 to 10. The answer lists the missing slips A11,A12, then
        // U-slip A5, then P-slip A6, with a tilde between groups.
        Assert.Contains("\"d\":\"A11,A12~A5~A6\"", Cancel("12033200~00011111~DIS~A3~A12~torn"));
        Assert.Equal("C", Status(3));
        Assert.Equal("U", Status(5));
        Assert.Equal("P", Status(6));
        Assert.Equal("C", Status(10));
    }

    [Fact]
    public void ErrorAnswers()
    {
        // Slip 101 exists only under account 00022222, so asking for it under 00011111 is refused,
        // while the last call below cancels it under its own account.
        Assert.Contains("\"d\":\"-1\"", Cancel("12033200~00011111~DIS~101~101~x"));
        Assert.Contains("\"d\":\"Negative Range\"", Cancel("12033200~00011111~DIS~A4~A1~x"));
        Assert.Contains("\"d\":\"-1\"", Cancel("12033200~00011111~DIS~ABC1~ABC4~x"));
        Assert.Contains("\"d\":\"-1\"", Cancel("12033200~00011111~DIS~A1~B4~x"));
        Assert.Contains("\"d\":\"-1\"", Cancel("12033200~00011111~DIS~A1~AB4~x"));
        Assert.Equal("I", Status(1));
        Assert.Contains("\"d\":\"0\"", Cancel("12033200~00022222~DIS~101~101~x"));
    }
}
