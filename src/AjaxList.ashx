<%@ WebHandler Language="C#" Class="AjaxList" %>
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

/// <summary>
/// The type-ahead lists behind CallAjax: answers "id;name" lines for the typed letters (text).
/// CDSLClientNames: CDSL clients by BOID; NSDLClientNames: NSDL clients by client id;
/// GenericAjaxList: the query text that GenericMethod builds (query), with @text the typed letters.
/// </summary>
public class AjaxList : IHttpHandler
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        string list = context.Request["list"], query;
        if (list == "CDSLClientNames")
            query = "select top 10 cdslclients_boid, rtrim(cdslclients_FirstHolderName) from master_cdslclients where cdslclients_FirstHolderName like @text order by cdslclients_FirstHolderName";
        else if (list == "NSDLClientNames")
            query = "select top 10 NsdlClients_BenAccountID, rtrim(NsdlClients_BenFirstHolderName) from master_nsdlclients where NsdlClients_BenFirstHolderName like @text order by NsdlClients_BenFirstHolderName";
        else
            query = context.Request["query"];
        DataTable dt = new DataTable();
        using (SqlDataAdapter da = new SqlDataAdapter(query, ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            da.SelectCommand.Parameters.AddWithValue("@text", context.Request["text"] + "%");
            da.Fill(dt);
        }
        StringBuilder sb = new StringBuilder();
        foreach (DataRow row in dt.Rows)
            sb.Append(row[0].ToString().Trim()).Append(';').Append(row[1].ToString().Trim()).Append('\n');
        context.Response.ContentType = "text/plain";
        context.Response.Write(sb.ToString());
    }
}
