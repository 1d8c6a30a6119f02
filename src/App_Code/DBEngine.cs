/*
 * Runs SQL on one connection string chosen at construction, opening and closing a new connection
 * for every call. Reads go through Fill into a DataTable, and writes go through Execute, which
 * returns the affected row count. Both set CommandTimeout to 0, which lets a command run with no
 * time limit. Select, InsurtFieldValue and SetFieldValue join the callers' SQL fragments into the
 * statement text as given, while OpeningBalance and the page check pass their values as
 * parameters. GetFieldValue marks an empty result with "n", and AddDataToDropDownList reads that
 * marker and then adds nothing.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// The pages' door to the database: selects, inserts and updates built from the callers' SQL parts,
/// the server's date, the ledger balance and the page access check.
/// </summary>
public class DBEngine
{
    readonly string connectionString;

    /// <param name="connection">A connection string; an empty one means DBConnectionDefault.</param>
    public DBEngine(string connection)
    {
        connectionString = string.IsNullOrEmpty(connection) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connection;
    }

    DataTable Fill(SqlCommand cmd)
    {
        DataTable dt = new DataTable();
        // Fill never calls Open: SqlDataAdapter.Fill opens a closed connection itself and closes
        // it again afterwards, and the using then disposes it.
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            cmd.Connection = con;
            cmd.CommandTimeout = 0;
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(dt);
            }
        }
        return dt;
    }

    int Execute(string sql)
    {
        using (SqlConnection con = new SqlConnection(connectionString))
        using (SqlCommand cmd = new SqlCommand(sql, con))
        {
            con.Open();
            cmd.CommandTimeout = 0;
            return cmd.ExecuteNonQuery();
        }
    }

    static string Select(string table, string fields, string where, string orderBy)
    {
        // Example: ("Master_Exchange", "Exchange_id, Exchange_shortname", "Exchange_id = 3", null)
        // gives "select Exchange_id, Exchange_shortname from Master_Exchange where Exchange_id =
        // 3"; a null or empty where or orderBy drops that clause.
        string sql = "select " + fields + " from " + table;
        if (!string.IsNullOrEmpty(where)) sql += " where " + where;
        if (!string.IsNullOrEmpty(orderBy)) sql += " order by " + orderBy;
        return sql;
    }

    public DataTable GetDataTable(string selectQuery)
    {
        return Fill(new SqlCommand(selectQuery));
    }

    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable(table, fields, where, null);
    }

    public DataTable GetDataTable(string table, string fields, string where, string orderBy)
    {
        return GetDataTable(Select(table, fields, where, orderBy));
    }

    public string[,] GetFieldValue(string table, string fields, string where, int fieldCount)
    {
        return GetFieldValue(table, fields, where, fieldCount, null);
    }

    /// <summary>The rows as text, fieldCount columns each; a single row whose first cell is "n" when there are none.</summary>
    public string[,] GetFieldValue(string table, string fields, string where, int fieldCount, string orderBy)
    {
        DataTable dt = GetDataTable(table, fields, where, orderBy);
        // There is at least one row, so the "n" marker always has a slot: no result with
        // fieldCount 2 gives {{"n", ""}}. fieldCount must not exceed the selected columns, or the
        // copy below throws on dt.Rows[i][j].
        string[,] values = new string[Math.Max(dt.Rows.Count, 1), fieldCount];
        for (int j = 0; j < fieldCount; j++) values[0, j] = "";
        if (dt.Rows.Count == 0) values[0, 0] = "n";
        for (int i = 0; i < dt.Rows.Count; i++)
            for (int j = 0; j < fieldCount; j++)
                values[i, j] = dt.Rows[i][j].ToString();
        return values;
    }

    public int InsurtFieldValue(string table, string fields, string values)
    {
        return Execute("insert into " + table + " (" + fields + ") values (" + values + ")");
    }

    public int SetFieldValue(string table, string setList, string where)
    {
        // The where keyword is always written, so every caller must give a condition.
        return Execute("update " + table + " set " + setList + " where " + where);
    }

    /// <summary>The database server's date and time.</summary>
    public DateTime GetDate()
    {
        return Convert.ToDateTime(GetDataTable("select getdate()").Rows[0][0]);
    }

    public void AddDataToDropDownList(string[,] data, DropDownList list)
    {
        // Expects GetFieldValue's shape: the value in column 0 and the shown text in column 1, so
        // at least two columns; the "n" marker adds nothing to the list.
        if (data[0, 0] == "n") return;
        for (int i = 0; i < data.GetLength(0); i++)
            list.Items.Add(new ListItem(data[i, 1], data[i, 0]));
    }

    /// <summary>The sub-account's ledger balance (debit less credit) in the main account up to the date, in [0][0].</summary>
    public DataTable OpeningBalance(string mainAccountId, string subAccountId, DateTime date, string segmentId, string companyId)
    {
        // isnull turns the sum over no matching rows into 0, so the table always has one row;
        // debits of 500 and credits of 200 give 300.
        SqlCommand cmd = new SqlCommand("select isnull(sum(AccountsLedger_AmountDr - AccountsLedger_AmountCr), 0) as Balance from Trans_AccountsLedger"
            + " where AccountsLedger_MainAccountID = @main and AccountsLedger_SubAccountID = @sub and AccountsLedger_TransactionDate <= @date"
            + " and AccountsLedger_ExchangeSegmentID = @segment and AccountsLedger_CompanyID = @company");
        cmd.Parameters.AddWithValue("@main", mainAccountId);
        cmd.Parameters.AddWithValue("@sub", subAccountId);
        cmd.Parameters.AddWithValue("@date", date);
        cmd.Parameters.AddWithValue("@segment", segmentId);
        cmd.Parameters.AddWithValue("@company", companyId);
        return Fill(cmd);
    }

    /// <summary>Sends the user to the sign-in page unless the menu of the user's segment holds the page.</summary>
    public void Call_CheckPageaccessebility(string url)
    {
        HttpContext context = HttpContext.Current;
        // Takes the last path segment, without the query: .../Reports/frm_Ledger.aspx?id=1 gives
        // frm_Ledger.aspx.
        string page = new Uri(url).Segments[new Uri(url).Segments.Length - 1];
        SqlCommand cmd = new SqlCommand("select mnu_id from tbl_trans_menu where mnu_menuLink like @page and mnu_segmentid = @segment");
        // Matches menu links in any folder that end in a slash followed by the page name.
        cmd.Parameters.AddWithValue("@page", "%/" + page);
        // With no segment in the session the parameter is NULL, so the equality matches no row and
        // the user is redirected.
        cmd.Parameters.AddWithValue("@segment", context.Session["userlastsegment"] ?? DBNull.Value);
        // Redirect with true ends the response, so nothing after a failed check runs on that
        // request.
        if (Fill(cmd).Rows.Count == 0)
            context.Response.Redirect("~/SignIn.aspx", true);
    }
}
