<%@ Page Language="C#" AutoEventWireup="true" CodeFile="PledgeTransactions.aspx.cs" Inherits="management_PledgeTransactions" %>
<html>
<head runat="server">
    <title>Margin Pledge Transactions</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript" src="../js/picker.js"></script>
    <script type="text/javascript">
        function $id(id) { return document.getElementById(id); }

        function Page_Load() {
            GroupRows();
            height();
        }

        function GroupRows() {
            $id('trGroupType').style.display = $id('ddlGroup').value == '1' ? '' : 'none';
            $id('trBranch').style.display = $id('ddlGroup').value == '1' ? 'none' : '';
        }

        function GroupChanged() {
            if ($id('ddlGroup').value == '1') $id('btnhide').click();
            else GroupRows();
        }

        function RecordDisplay() {
            $id('divResult').style.display = '';
            $id('divPick').style.display = 'none';
            GroupRows();
            height();
        }

        function alertstatus(msg) {
            alert(msg);
        }

        function ChangeRowColor(id, count) {
            for (var i = 0; i < count; i++)
                if ($id('row' + i)) $id('row' + i).style.backgroundColor = '';
            $id(id).style.backgroundColor = '#ffe4b5';
        }

        // The release quantity may not exceed the pledged quantity.
        function fn_Releaseqty(box, quantity, value, releaseQty) {
            if (value == '' || isNaN(value) || parseFloat(value) > parseFloat(quantity)) {
                alert('Release quantity can not be more than the pledged quantity ' + quantity + '.');
                box.value = releaseQty;
            }
        }

        function ReceiveServerData(r) {
            var at = r.indexOf('~'), kind = r.substring(0, at), ids = r.substring(at + 1);
            var field = { Clients: 'HiddenField_Client', ScripsExchange: 'HiddenField_Scrip', Group: 'HiddenField_Group', Branch: 'HiddenField_Branch' }[kind];
            $id(field).value = ids;
            $id('lblChosen').innerHTML = kind + ': ' + ids;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Margin Pledge / Re-pledge Release Transfer</h3>
        <table>
            <tr><td>Transfer Date</td><td><dxe:ASPxDateEdit ID="DtTransferDate" runat="server" /></td></tr>
            <tr><td>Account Type</td><td><asp:DropDownList ID="ddlAccountType" runat="server" onchange="$id('btnAcoountTypeCHk').click()">
                <asp:ListItem Value="M">Margin Pledge</asp:ListItem>
                <asp:ListItem Value="R">Margin Re-pledge</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr><td>Release From</td><td><asp:DropDownList ID="ddlReleaseFromAc" runat="server" onchange="$id('btnTrsferTo').click()" /></td></tr>
            <tr><td>Release To</td><td><asp:DropDownList ID="ddlReleaseToAc" runat="server" /></td></tr>
            <tr><td>Clients</td><td>
                <asp:RadioButton ID="rdbClientALL" runat="server" GroupName="Clients" Text="All" Checked="true" />
                <asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="Clients" Text="Selected" onclick="StartPick('Clients')" /></td></tr>
            <tr><td>Scrips</td><td>
                <asp:RadioButton ID="rdbScripAll" runat="server" GroupName="Scrips" Text="All" Checked="true" />
                <asp:RadioButton ID="rdbScripSelected" runat="server" GroupName="Scrips" Text="Selected" onclick="StartPick('ScripsExchange')" /></td></tr>
            <tr><td>By</td><td><asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged()">
                <asp:ListItem Value="0">Branch</asp:ListItem>
                <asp:ListItem Value="1">Group</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr id="trGroupType"><td>Group Type</td><td><asp:DropDownList ID="ddlgrouptype" runat="server" />
                <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="Groups" Text="All" Checked="true" />
                <asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="Groups" Text="Selected" onclick="StartPick('Group')" /></td></tr>
            <tr id="trBranch"><td>Branch</td><td>
                <asp:RadioButton ID="rdbranchAll" runat="server" GroupName="Branches" Text="All" Checked="true" />
                <asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="Branches" Text="Selected" onclick="StartPick('Branch')" /></td></tr>
        </table>
        <asp:HiddenField ID="HiddenField_Client" runat="server" />
        <asp:HiddenField ID="HiddenField_Scrip" runat="server" />
        <asp:HiddenField ID="HiddenField_Group" runat="server" />
        <asp:HiddenField ID="HiddenField_Branch" runat="server" />
        <div id="divPick" style="display:none">
            <span id="lblPickKind"></span>: <input type="text" id="txtPick" autocomplete="off" onkeyup="CallAjax(this,'GenericAjaxList',event,PickQuery())" />
            <input type="hidden" id="txtPick_hidden" />
            <input type="button" value="Add" onclick="AddPick()" /> <input type="button" value="Done" onclick="DonePick()" />
            <span id="lblPicked"></span>
        </div>
        <span id="lblChosen"></span>
        <asp:Button ID="btnAcoountTypeCHk" runat="server" OnClick="btnAcoountTypeCHk_Click" style="display:none" />
        <asp:Button ID="btnTrsferTo" runat="server" OnClick="btnTrsferTo_Click" style="display:none" />
        <asp:Button ID="btnhide" runat="server" OnClick="btnhide_Click" style="display:none" />
        <asp:Button ID="btnshow" runat="server" Text="Show" OnClick="btnshow_Click" />
        <div id="divResult" style="display:none">
            <div id="divdisplay" runat="server"></div>
            <asp:Button ID="btnProcessing1" runat="server" Text="Process" OnClick="btnProcessing1_Click" />
            <asp:GridView ID="grdInterAcTransfer" runat="server" AutoGenerateColumns="false"
                OnRowCreated="grdInterAcTransfer_RowCreated" OnRowDataBound="grdInterAcTransfer_RowDataBound">
                <Columns>
                    <asp:TemplateField><ItemTemplate><asp:CheckBox ID="chkSelected" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:BoundField DataField="GrpName" HeaderText="Branch/Group" />
                    <asp:TemplateField HeaderText="Client"><ItemTemplate>
                        <%# Eval("ClientName") %> <%# Eval("ClientUcc") %> <asp:Label ID="lblCustomerID" runat="server" Text='<%# Eval("CustomerID") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Scrip"><ItemTemplate>
                        <%# Eval("ScripName") %> <asp:Label ID="lblProductid" runat="server" Text='<%# Eval("ProductID") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="ISIN"><ItemTemplate><asp:Label ID="lblIsin" runat="server" Text='<%# Eval("Isin") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Segment"><ItemTemplate>
                        <%# Eval("SegName") %> <asp:Label ID="lblSegID" runat="server" Text='<%# Eval("SegID") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Pledge Order No."><ItemTemplate><asp:Label ID="lblReference" runat="server" Text='<%# Eval("Reference") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Quantity" ItemStyle-HorizontalAlign="Right"><ItemTemplate><asp:Label ID="lblQuantity" runat="server" Text='<%# Eval("ReleaseQty") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Release Qty"><ItemTemplate>
                        <asp:TextBox ID="txtReleaseQty" runat="server" Text='<%# Eval("ReleaseQty") %>' />
                        <asp:Label ID="lblReleaseQty" runat="server" Text='<%# Eval("ReleaseQty") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
            Remarks <asp:TextBox ID="txtRemarks" runat="server" />
            <asp:Button ID="btnProcessing2" runat="server" Text="Process" OnClick="btnProcessing2_Click" />
            Export <asp:DropDownList ID="ddlExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlExport_SelectedIndexChanged">
                <asp:ListItem Value="0">Select</asp:ListItem>
                <asp:ListItem Value="1">Excel</asp:ListItem>
                <asp:ListItem Value="2">PDF</asp:ListItem>
            </asp:DropDownList>
        </div>
    </form>
</body>
</html>
