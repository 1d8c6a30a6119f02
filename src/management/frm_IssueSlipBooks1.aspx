<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_IssueSlipBooks1.aspx.cs" Inherits="management_frm_IssueSlipBooks1" %>
<html>
<head runat="server">
    <title>Issue Slip Books</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript" src="../js/slipbooks.js"></script>
    <script type="text/javascript">function PageLoad() { $id('txtAccount').focus(); }</script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
        <h3>Issue Slip Books (CDSL)</h3>
        <table>
            <tr><td>DP</td><td><dxe:ASPxComboBox ID="ddlDPID" runat="server" ClientInstanceName="ddlDPID" />
                <asp:SqlDataSource ID="DpIdSource" runat="server" ConnectionString="<%$ ConnectionStrings:crmConnectionString %>"
                    SelectCommand="select cmp_Name + ' [' + exch_TMCode + ']' as compname, exch_TMCode as dp_dpid from tbl_master_companyExchange join tbl_master_company on cmp_internalid = exch_compId where exch_membershipType = 'CDSL' and exch_compId = @company">
                    <SelectParameters><asp:SessionParameter Name="company" SessionField="LastCompany" Type="String" /></SelectParameters>
                </asp:SqlDataSource></td></tr>
            <tr><td>Account</td><td><asp:TextBox ID="txtAccount" runat="server" autocomplete="off" />
                <asp:TextBox ID="txtAccount_hidden" runat="server" style="display:none" /></td></tr>
            <tr><td>Issue Date</td><td><dxe:ASPxDateEdit ID="txtDate" runat="server" EditFormatString="yyyy-MM-dd" /></td></tr>
            <tr><td>Slip Type</td><td><asp:DropDownList ID="ddlSlipType" runat="server" onchange="NextSlip()">
                <asp:ListItem Value="DIS">Delivery Instruction</asp:ListItem>
                <asp:ListItem Value="PLG">Pledge</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr><td>POA</td><td><asp:DropDownList ID="ddlPOA" runat="server">
                <asp:ListItem Value="N">No</asp:ListItem>
                <asp:ListItem Value="Y">Yes</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr><td>Series</td><td><asp:TextBox ID="txtSeries" runat="server" MaxLength="2" onchange="NextSlip()" /></td></tr>
            <tr><td>Slip No.</td><td><asp:TextBox ID="txtSlipFrom" runat="server" onchange="BooksOfSlips()" /> to
                <asp:TextBox ID="txtSlipTo" runat="server" onchange="BooksOfSlips()" /></td></tr>
            <tr><td>Book No.</td><td><asp:TextBox ID="txtBookNoFrom" runat="server" onchange="SlipsOfBooks()" /> to
                <asp:TextBox ID="txtBookNoTo" runat="server" onchange="SlipsOfBooks()" /></td></tr>
            <tr><td>Total Books</td><td><asp:TextBox ID="txtTotalBook" runat="server" /></td></tr>
            <tr><td>Remarks</td><td><asp:TextBox ID="txtRemarks" runat="server" /></td></tr>
        </table>
        <input type="button" value="Issue" onclick="IssueSlips()" />
        <dxe:ASPxComboBox ID="ASPxComboBox1" runat="server" ClientInstanceName="ASPxComboBox1" OnCallback="ASPxComboBox1_Callback"
            style="display:none" ClientSideEvents-EndCallback="IssueEnd" />
        <span id="lblStatus"></span>
    </form>
</body>
</html>
