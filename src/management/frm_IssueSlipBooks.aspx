<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_IssueSlipBooks.aspx.cs" Inherits="management_frm_IssueSlipBooks" %>
<html>
<head runat="server">
    <title>Issue Slip Books</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript" src="../js/slipbooks.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
        <h3>Issue Slip Books (<%= dp %>)</h3>
        <table>
            <tr><td>DP</td><td><dxe:ASPxComboBox ID="ddlDPID" runat="server" ClientInstanceName="ddlDPID" /></td></tr>
            <tr><td>Account</td><td><asp:TextBox ID="txtAccount" runat="server" autocomplete="off" />
                <asp:TextBox ID="txtAccount_hidden" runat="server" style="display:none" /></td></tr>
            <tr><td>Issue Date</td><td><dxe:ASPxDateEdit ID="txtDate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
            <tr><td>Slip Type</td><td><asp:DropDownList ID="ddlSlipType" runat="server" onchange="NextSlip()">
                <asp:ListItem Value="DIS">Delivery Instruction</asp:ListItem>
                <asp:ListItem Value="PLG">Pledge</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr><td>POA</td><td><asp:DropDownList ID="ddlPOA" runat="server">
                <asp:ListItem Value="N">No</asp:ListItem>
                <asp:ListItem Value="Y">Yes</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr><td>Loose Slip</td><td><asp:DropDownList ID="Cmb_IsSlipLoose" runat="server">
                <asp:ListItem Value="N">No</asp:ListItem>
                <asp:ListItem Value="Y">Yes</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr><td>DIS Format</td><td><asp:DropDownList ID="Cmb_DisFormat" runat="server">
                <asp:ListItem Value="New">New</asp:ListItem>
                <asp:ListItem Value="Old">Old</asp:ListItem>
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
        <input type="button" value="Show" onclick="ShowSign()" />
        <dxe:ASPxComboBox ID="ASPxComboBox1" runat="server" ClientInstanceName="ASPxComboBox1" OnCallback="ASPxComboBox1_Callback"
            style="display:none" ClientSideEvents-EndCallback="IssueEnd" />
        <span id="lblStatus"></span>
        <table><tr id="trSign"><td>
            Account: <span id="lblBenID"></span> Last Transaction: <span id="lblTranDate"></span>
            Ledger Balance: <span id="lblLedgerBalance"></span>
            <asp:Button ID="BtnPrint1" runat="server" Text="Print" OnClick="BtnPrint1_Click" OnClientClick="window.print(); return false;" />
        </td></tr></table>
        <dxwgv:ASPxGridView ID="gridSign" runat="server" ClientInstanceName="gridSign" OnCustomCallback="gridSign_CustomCallback"
            OnCustomJSProperties="gridSign_CustomJSProperties" ClientSideEvents-EndCallback="SignEnd" />
    </form>
</body>
</html>
