<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_ArbitrageRates_Int.aspx.cs" Inherits="Management_ArbitrageRates_Int" %>
<html>
<head runat="server">
    <title>Inter-Exchange Arbitrage Rate</title>
    <script type="text/javascript" src="../js/site.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Inter-Exchange Arbitrage Rate</h3>
        <table>
            <tr><td>Date</td><td><dxe:ASPxDateEdit ID="dtDate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
            <tr><td>Asset</td><td><asp:TextBox ID="txtasset" runat="server" autocomplete="off" />
                <asp:TextBox ID="txtasset_hidden" runat="server" style="display:none" /></td></tr>
            <tr><td>Exchange From</td><td><asp:TextBox ID="txtexchangefrom" runat="server" autocomplete="off" />
                <asp:TextBox ID="txtexchangefrom_hidden" runat="server" style="display:none" /></td></tr>
            <tr><td>Exchange To</td><td><asp:TextBox ID="txtexchangeto" runat="server" autocomplete="off" />
                <asp:TextBox ID="txtexchangeto_hidden" runat="server" style="display:none" /></td></tr>
            <tr><td>Expiry From</td><td><dxe:ASPxDateEdit ID="dtExFrom" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
            <tr><td>Expiry To</td><td><dxe:ASPxDateEdit ID="dtExTo" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
            <tr><td>Rate</td><td><asp:TextBox ID="txtRate" runat="server" /></td></tr>
            <tr><td>Holding Charge</td><td><asp:TextBox ID="txtHChrg" runat="server" /></td></tr>
            <tr><td>Premium</td><td><asp:TextBox ID="txtPrm" runat="server" /></td></tr>
            <tr><td>Forward Premium</td><td><asp:TextBox ID="txtFPrm" runat="server" /></td></tr>
        </table>
        <asp:Button ID="btnYes" runat="server" Text="Save" OnClick="btnYes_Click" />
        <asp:Button ID="btnNo" runat="server" Text="Close" OnClick="btnNo_Click" />
    </form>
</body>
</html>
