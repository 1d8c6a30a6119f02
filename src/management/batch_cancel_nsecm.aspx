<%@ Page Language="C#" AutoEventWireup="true" CodeFile="batch_cancel_nsecm.aspx.cs" Inherits="management_batch_cancel_nsecm" %>
<html>
<head runat="server">
    <title>Demat Batches</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript">
        function PageLoad() {
            document.getElementById('dtexec').focus();
        }

        function HideCanDate() {
            document.getElementById('trNewDate').style.display = 'none';
        }

        function ShowCanDate() {
            document.getElementById('trNewDate').style.display = '';
        }

        // Only some transactions of the batch may be deleted: delete those when the user agrees.
        function DeleteConf() {
            if (confirm('Some transactions of this batch cannot be deleted. Delete the others?'))
                document.getElementById('btnDelete').click();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Demat Batches</h3>
        Export Date <dxe:ASPxDateEdit ID="dtexec" runat="server" EditFormatString="dd-MM-yyyy" />
        <asp:Button ID="Button1" runat="server" Text="Show" OnClick="Button1_Click" />
        <asp:GridView ID="gridSummary" runat="server" AutoGenerateColumns="false" EmptyDataText="No batch found.">
            <Columns>
                <asp:TemplateField><ItemTemplate><asp:CheckBox ID="chb1" runat="server" /></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="DematTransactions_BatchNumber" HeaderText="Batch No." />
                <asp:TemplateField HeaderText="Export Time"><ItemTemplate><%# ReturnTime(Eval("DematTransactions_BatchExportDate").ToString()) %></ItemTemplate></asp:TemplateField>
                <asp:TemplateField HeaderText="Own Account"><ItemTemplate>
                    <asp:Label ID="lblOwnAccount" runat="server" Text='<%# Eval("OwnAccount") %>' style="display:none" />
                    <%# Eval("AccountName") %></ItemTemplate></asp:TemplateField>
                <asp:BoundField DataField="Transactions" HeaderText="Transactions" />
                <asp:BoundField DataField="Type" HeaderText="Type" />
                <asp:TemplateField><ItemTemplate>
                    <asp:LinkButton ID="lnkSaveFile" runat="server" Text="Save File" CommandArgument='<%# Eval("DematTransactions_BatchNumber") %>' OnClick="lnkSaveFile_Click" />
                    <asp:LinkButton ID="lnkDelete" runat="server" Text="Delete" CommandArgument='<%# Eval("DematTransactions_BatchNumber") %>' OnClick="lnkDelete_Click" />
                </ItemTemplate></asp:TemplateField>
            </Columns>
        </asp:GridView>
        <asp:Button ID="cmdcancel" runat="server" Text="Cancel Batch" OnClick="cmdcancel_Click" Visible="false" />
        <asp:Button ID="btnCancelNDate" runat="server" Text="Cancel and Move to New Date" OnClientClick="ShowCanDate(); return false;" />
        <table><tr id="trNewDate"><td>
            New Date <dxe:ASPxDateEdit ID="ASPxDtDate" runat="server" EditFormatString="dd-MM-yyyy" />
            <asp:Button ID="btnSaveDate" runat="server" Text="Save" OnClick="btnSaveDate_Click" />
        </td></tr></table>
        <asp:Button ID="btnDelete" runat="server" OnClick="btnDelete_Click" style="display:none" />
    </form>
</body>
</html>
