<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_UnreconciledDematTransactions_Show.aspx.cs" Inherits="management_frm_UnreconciledDematTransactions_Show" %>
<html>
<head runat="server">
    <title>Unreconciled Demat Transactions</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript">
        function pageload() {
            height();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Unreconciled Demat Transactions</h3>
        <h4>Customers</h4>
        <a href="javascript:gridCustomer.PerformCallback('cust~s');">Filter</a>
        <a href="javascript:gridCustomer.PerformCallback('cust~All');">All Records</a>
        <dxwgv:ASPxGridView ID="gridCustomer" runat="server" ClientInstanceName="gridCustomer" OnCustomCallback="grid_CustomCallback"
            ClientSideEvents-EndCallback="function(s, e) { height(); }" />
        <h4>Products</h4>
        <a href="javascript:gridProduct.PerformCallback('prod~s');">Filter</a>
        <a href="javascript:gridProduct.PerformCallback('prod~All');">All Records</a>
        <dxwgv:ASPxGridView ID="gridProduct" runat="server" ClientInstanceName="gridProduct" OnCustomCallback="grid_CustomCallback"
            ClientSideEvents-EndCallback="function(s, e) { height(); }" />
    </form>
</body>
</html>
