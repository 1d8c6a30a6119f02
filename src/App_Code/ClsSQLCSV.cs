namespace ExportCSV.Classes
{
    /// <summary>The trade import page creates one and calls nothing on it.</summary>
    public class ClsSQLCSV
    {
    }
}
