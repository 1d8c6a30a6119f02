/*
 * Builds a report once, as lines of text cells in Lines, which both exports then lay out, so the
 * Excel and PDF files hold the same content. The header and footer tables give only their first
 * column, one cell per line, placed around the column names and data rows. Each export renders
 * into memory and hands the bytes to Send. Send replaces the response with an attachment and ends
 * it, so nothing runs after an export call on that request.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Web;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

/// <summary>
/// Sends a report to the browser as an Excel or a PDF file: the header table's lines, the rows under
/// their column names, a total line when the rows have number columns, then the footer's lines.
/// </summary>
public class ExcelFile
{
    List<string[]> Lines(DataTable rows, string totalLabel, DataTable header, DataTable footer)
    {
        List<string[]> lines = new List<string[]>();
        foreach (DataRow h in header.Rows) lines.Add(new string[] { Convert.ToString(h[0]) });
        string[] names = new string[rows.Columns.Count];
        for (int i = 0; i < names.Length; i++) names[i] = rows.Columns[i].ColumnName;
        lines.Add(names);
        decimal[] totals = new decimal[rows.Columns.Count];
        bool anyNumber = false;
        foreach (DataRow r in rows.Rows)
        {
            string[] cells = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                cells[i] = Convert.ToString(r[i]);
                // Only decimal, int and double cells count toward the totals; DBNull, text and
                // other number types such as long are shown but not summed.
                if (r[i] is decimal || r[i] is int || r[i] is double) { totals[i] += Convert.ToDecimal(r[i]); anyNumber = true; }
            }
            lines.Add(cells);
        }
        if (anyNumber)
        {
            string[] total = new string[names.Length];
            total[0] = totalLabel;
            // Column 0 holds the label, so it is never summed. A total of 0 shows blank, so a
            // column holding 5 and -5 gives an empty cell.
            for (int i = 1; i < names.Length; i++) total[i] = totals[i] == 0 ? "" : totals[i].ToString();
            lines.Add(total);
        }
        foreach (DataRow f in footer.Rows) lines.Add(new string[] { Convert.ToString(f[0]) });
        return lines;
    }

    static void Send(byte[] file, string title, string extension, string contentType)
    {
        HttpResponse response = HttpContext.Current.Response;
        response.Clear();
        response.ContentType = contentType;
        // A title "Ledger 01/04" gives the file name "Ledger 01-04.xlsx".
        response.AddHeader("Content-Disposition", "attachment; filename=\"" + title.Replace('/', '-') + extension + "\"");
        response.BinaryWrite(file);
        response.End();
    }

    public void ExportToExcelforExcel(DataTable rows, string title, string totalLabel, DataTable header, DataTable footer)
    {
        MemoryStream stream = new MemoryStream();
        // Disposing the document writes the package into the stream, so the bytes are taken only
        // after this block.
        using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            WorkbookPart workbook = document.AddWorkbookPart();
            workbook.Workbook = new Workbook();
            WorksheetPart sheetPart = workbook.AddNewPart<WorksheetPart>();
            SheetData data = new SheetData();
            sheetPart.Worksheet = new Worksheet(data);
            foreach (string[] line in Lines(rows, totalLabel, header, footer))
            {
                Row row = new Row();
                foreach (string cell in line)
                    row.Append(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(cell ?? "")) });
                data.Append(row);
            }
            workbook.Workbook.AppendChild(new Sheets()).Append(new Sheet { Id = workbook.GetIdOfPart(sheetPart), SheetId = 1, Name = "Report" });
        }
        Send(stream.ToArray(), title, ".xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
    }

    public void ExportToPDF(DataTable rows, string title, string totalLabel, DataTable header, DataTable footer)
    {
        PdfDocument document = new PdfDocument();
        document.Info.Title = title;
        XFont font = new XFont("DejaVu Sans", 7);
        PdfPage page = null;
        XGraphics graphics = null;
        double y = 0;
        foreach (string[] line in Lines(rows, totalLabel, header, footer))
        {
            // Starts a new landscape page when the next line would come within 40 points of the
            // bottom; each page starts 40 points down.
            if (page == null || y > page.Height.Point - 40)
            {
                page = document.AddPage();
                page.Orientation = PdfSharpCore.PageOrientation.Landscape;
                graphics = XGraphics.FromPdfPage(page);
                y = 40;
            }
            // Each line splits the page width, less 30-point margins, equally among its cells:
            // four cells on a page 842 points wide get (842 - 60) / 4 = 195.5 points each, and a
            // one-cell header line gets the whole width.
            double width = (page.Width.Point - 60) / Math.Max(line.Length, 1);
            for (int i = 0; i < line.Length; i++)
                graphics.DrawString(line[i] ?? "", font, XBrushes.Black, new XRect(30 + i * width, y, width - 4, 10), XStringFormats.TopLeft);
            y += 12;
        }
        MemoryStream stream = new MemoryStream();
        // false keeps the stream open so ToArray can read it.
        document.Save(stream, false);
        Send(stream.ToArray(), title, ".pdf", "application/pdf");
    }
}
