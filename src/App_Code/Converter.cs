using System;
using System.Data;
using System.Globalization;
using System.IO;

/// <summary>Date and number formats of the pages, and rows as XML for the procedures.</summary>
public class Converter
{
    /// <summary>The edit format of the date boxes.</summary>
    public string GetDateFormat(string kind)
    {
        return kind == "Date" ? "dd-MM-yyyy" : "dd-MM-yyyy HH:mm";
    }

    /// <summary>A date's text as dd-MM-yyyy.</summary>
    public string ArrangeDate2(string dateText)
    {
        return Convert.ToDateTime(dateText).ToString("dd-MM-yyyy");
    }

    /// <summary>The rows as XML: NewDataSet, a Table element per row, an element per column.</summary>
    public string ConvertDataTableToXML(DataTable table)
    {
        DataSet ds = new DataSet("NewDataSet");
        DataTable copy = table.Copy();
        copy.TableName = "Table";
        ds.Tables.Add(copy);
        using (StringWriter sw = new StringWriter())
        {
            ds.WriteXml(sw);
            return sw.ToString();
        }
    }

    /// <summary>The amount with thousands grouped by three and two decimals, without its sign.</summary>
    public string formatmoneyinUs(decimal value)
    {
        return Math.Abs(value).ToString("#,##0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>The amount with thousands grouped by three and two decimals, keeping its sign.</summary>
    public string getFormattedvaluewithoriginalsign(decimal value)
    {
        return value.ToString("#,##0.00", CultureInfo.InvariantCulture);
    }

    /// <summary>Two decimals, or four when the value has more than two.</summary>
    public string getFormattedvaluecheckorginaldecimaltwoorfour(decimal value)
    {
        return value.ToString(Math.Round(value, 2) == value ? "#,##0.00" : "#,##0.0000", CultureInfo.InvariantCulture);
    }
}
