using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>Calls stored procedures over DBConnectionDefault with parameters given as parallel arrays.</summary>
public static class SQLProcedures
{
    /// <summary>The type code as the callers pass it: V varchar, C char, I int, D date, DE decimal; null is varchar.</summary>
    static SqlDbType TypeOf(string code)
    {
        switch (code)
        {
            case "C": return SqlDbType.Char;
            case "I": return SqlDbType.Int;
            case "D": return SqlDbType.Date;
            case "DE": return SqlDbType.Decimal;
            default: return SqlDbType.VarChar;
        }
    }

    /// <summary>The procedure's command; a null name (a slot the caller left unused) is skipped.</summary>
    static SqlCommand Command(string procedure, string[] names, string[] types, string[] values)
    {
        SqlCommand cmd = new SqlCommand(procedure);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.CommandTimeout = 0;
        for (int i = 0; i < names.Length; i++)
        {
            if (names[i] == null) continue;
            SqlParameter p = cmd.Parameters.Add("@" + names[i], TypeOf(types[i]));
            p.Value = values[i] == null ? (object)DBNull.Value : values[i];
        }
        return cmd;
    }

    static DataSet Fill(SqlCommand cmd)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            cmd.Connection = con;
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                da.Fill(ds);
            }
        }
        return ds;
    }

    /// <summary>The procedure's first result set; an empty table when it has none.</summary>
    public static DataTable SelectProcedureArr(string procedure, string[] names, string[] types, string[] values)
    {
        DataSet ds = Fill(Command(procedure, names, types, values));
        return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
    }

    /// <summary>All the procedure's result sets, and its output parameter's value in output ("" when null).</summary>
    public static DataSet SelectProcedureArrDS(string procedure, string[] names, string outputName, string[] types,
        string outputType, string[] values, ref string output)
    {
        SqlCommand cmd = Command(procedure, names, types, values);
        SqlParameter outParam = cmd.Parameters.Add("@" + outputName, TypeOf(outputType));
        outParam.Size = 4000;
        outParam.Direction = ParameterDirection.Output;
        DataSet ds = Fill(cmd);
        output = Convert.ToString(outParam.Value);
        return ds;
    }
}
