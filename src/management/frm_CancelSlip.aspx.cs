/*
 * Cancels a range of depository slips through the sp_CancelDpSlip procedure, called from the
 * browser as a page method. CancelSlip splits its input on '~' and separates an optional one- or
 * two-character prefix from the first and last slip numbers. It rejects malformed or backwards
 * ranges, then sends seven values to the procedure and turns its status rows into a reply string.
 * Page_Load only starts the client PageLoad script.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.Services;

public partial class management_frm_CancelSlip : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // The IsStartupScriptRegistered check keeps PageLoad() from being registered twice under
        // the Today key.
        if (!ClientScript.IsStartupScriptRegistered("Today"))
        {
            ClientScript.RegisterStartupScript(typeof(Page), "Today", "<script>PageLoad();</script>");
        }
    }

    /// <summary>
    /// Input parts by position: 0 and 1 go to the dpid and benId parameters, 2 is the slip type, 3
    /// and 4 are the first and last slip, and 5 is the reason. Fewer than six parts makes the
    /// indexing throw. Returns "-1" for a bad slip number, "Negative Range" when the last slip is
    /// below the first, and otherwise the reply built from the procedure result.
    /// </summary>
    [WebMethod]
    public static string CancelSlip(string slipRange)
    {
        string[] field = new string[7]; string[] datatype = new string[7]; string[] value = new string[7];
        string[] AllValues = slipRange.Split('~');
        string dpId = AllValues[3].Trim();
        string benId = AllValues[4].Trim();
        string Remarks = AllValues[5].Trim();

        //check Pre-fix & assign corrsp value to var

        string slipPrefix = ""; string slipFrom=""; string slipTo="";
        string rslt = "", InMessage = "", UsedMessage = "", PartUsedMessage = "";        
        int dpOut, temp;

        // A first slip that parses as a whole number has no prefix, and both ends are used as
        // typed.
        if (int.TryParse(dpId, out dpOut) == true)
        {
            slipPrefix = "";
            slipFrom = dpId;
            slipTo = benId;                     
        }
        else
        {
            int dpLen = dpId.Length;
            int benLen = benId.Length;
            if (dpLen < 2)
            {
                return "-1";
            }
            // A one-character prefix is tried first: "A1001" to "A1010" gives prefix A, from 1001
            // and to 1010. The last slip must start with the same prefix, or slipTo becomes empty
            // and is rejected below.
            string dp = dpId.Substring(1, dpLen - 1);
            if (int.TryParse(dp, out temp) == true)
            {
                slipPrefix = dpId.Substring(0, 1);
                slipFrom = dp;
                slipTo = benId.StartsWith(slipPrefix) ? benId.Substring(1, benLen - 1) : "";
            }
            else
            {
                // Next a two-character prefix is tried: "AB05" gives prefix AB and from 05. For a
                // two-character value the remainder is empty, fails to parse and leads to "-1".
                string dp2=dpId.Substring(2,dpLen-2);
                if(int.TryParse(dp2, out temp) == true)
                {
                    slipPrefix = dpId.Substring(0, 2);
                    slipFrom = dpId.Substring(2, dpLen - 2);
                    slipTo = benId.StartsWith(slipPrefix) ? benId.Substring(2, benLen - 2) : "";
                }
                else
                {
                    return "-1";
                }
            }
        }

        // The last slip needs the first one's prefix and a number after it.
        if (!int.TryParse(slipTo, out temp))
        {
            return "-1";
        }
        // The ends are compared as integers, so leading zeros do not matter: 05 to 09 passes,
        // while 09 to 05 gives "Negative Range". The text with its zeros is what gets sent.
        if (Convert.ToInt32(slipTo) - Convert.ToInt32(slipFrom) < 0)
        {
            return "Negative Range";
        }

        // Every parameter is sent with type code V. The prefix, from and to values are the parsed
        // parts, not the raw slip text.
        field[0] = "dpid";      datatype[0] = "V"; value[0] = AllValues[0];
        field[1] = "benId";     datatype[1] = "V"; value[1] = AllValues[1];
        field[2] = "slipType";  datatype[2] = "V"; value[2] = AllValues[2];
        field[3] = "slipPrefix";datatype[3] = "V"; value[3] = slipPrefix;
        field[4] = "slipFrom";  datatype[4] = "V"; value[4] = slipFrom;
        field[5] = "slipTo";    datatype[5] = "V"; value[5] = slipTo;
        field[6] = "reason";    datatype[6] = "V"; value[6] = Remarks;

        DataTable chk = SQLProcedures.SelectProcedureArr("sp_CancelDpSlip", field, datatype, value);

        // Row 0, column 1 holds the overall status. For "[x]" each later row pairs a slip in
        // column 0 with a code in column 1: code 1 goes to InMessage, 2 to UsedMessage and 0 to
        // PartUsedMessage, each kept as a comma list. Other codes are dropped.
        if (chk.Rows[0][1].ToString() == "[x]")
        {
            for (int i = 1; i < chk.Rows.Count; i++)
            {
                if (chk.Rows[i][1].ToString() == "1")
                {
                    if (InMessage == "")
                    {
                        InMessage = InMessage + (chk.Rows[i][0].ToString());
                    }
                    else
                    {
                        InMessage = InMessage + "," + chk.Rows[i][0].ToString();
                    }
                }
                else if (chk.Rows[i][1].ToString() == "2")
                {
                    if (UsedMessage == "")
                    {
                        UsedMessage = UsedMessage + (chk.Rows[i][0].ToString());
                    }
                    else
                    {
                        UsedMessage = UsedMessage + "," + chk.Rows[i][0].ToString();
                    }
                }
                else if (chk.Rows[i][1].ToString() == "0")
                {
                    if (PartUsedMessage == "")
                    {
                        PartUsedMessage = PartUsedMessage + (chk.Rows[i][0].ToString());
                    }
                    else
                    {
                        PartUsedMessage = PartUsedMessage + "," + chk.Rows[i][0].ToString();
                    }
                }
            }
        }

        rslt = ""; //return msg
        // Status -1 and 0 pass through as text, "[x]" gives the three lists joined by '~', and any
        // other status gives an empty string. For example, rows (1001,1), (1002,2) and (1003,1)
        // give "1001,1003~1002~".
        if(chk.Rows[0][1].ToString()=="-1")
        {
            rslt= "-1";
        }
        else if (chk.Rows[0][1].ToString() == "0")
        {
            rslt= "0";
        }
        else if (chk.Rows[0][1].ToString() == "[x]")
        {
            rslt= InMessage + "~" + UsedMessage + "~" + PartUsedMessage;
        }
        return rslt;
    }
}
