// Stand-in for Crystal Reports: the two namespaces that frm_WelcomeLetter imports and does not use.
namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>Stand-in: Crystal Reports' report document, which nothing here calls.</summary>
    public class ReportDocument { }
}

namespace CrystalDecisions.Shared
{
    /// <summary>Stand-in: Crystal Reports' export formats, which nothing here calls.</summary>
    public enum ExportFormatType { PortableDocFormat }
}
