<%@ Page Language="C#" AutoEventWireup="true" CodeFile="InterAccountTransfer.aspx.cs" Inherits="management_InterAccountTransfer" %>
<html>
<head runat="server">
    <title>Inter Account Transfer</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript" src="../js/picker.js"></script>
    <script type="text/javascript">
        function $id(id) { return document.getElementById(id); }

        function Page_Load() {
            $id('trTargetAc').style.display = $id('cmbTargetAc').value == 'O' ? '' : 'none';
            $id('trGroupType').style.display = $id('ddlGroup').value == '1' ? '' : 'none';
            $id('trBranch').style.display = $id('ddlGroup').value == '1' ? 'none' : '';
            $id('divPick').style.display = 'none';
            height();
        }

        function GroupChanged() {
            if ($id('ddlGroup').value == '1') $id('btnhide').click();
            else Page_Load();
        }

        var messages = {
            b: 'No Record Found.',
            c: 'Portion must be from 0 to 100.',
            d: 'Portion must be a whole number.',
            e: 'Residual account can not be the same as the target account.',
            f: 'Choose a residual account, or a target currency other than the active one.',
            g: 'Source and target account are the same: choose another target currency.'
        };

        function AfterShow(code) {
            $id('divResult').style.display = code == 'a' ? '' : 'none';
            if (code != 'a') alert(messages[code]);
        }

        function SelectAll(id) {
            var all = $id(id).checked, boxes = document.getElementsByTagName('input');
            for (var i = 0; i < boxes.length; i++)
                if (boxes[i].type == 'checkbox' && boxes[i].id.indexOf('ChkDelivery') >= 0) boxes[i].checked = all;
        }

        // The amount to move may not exceed the row's balance.
        function DeliverableValue(box, balance) {
            if (box.value != '' && parseFloat(box.value) > parseFloat(balance)) {
                alert('Amount can not be more than the balance ' + balance + '.');
                box.value = balance;
            }
        }

        function ReceiveServerData(r) {
            var at = r.indexOf('~');
            $id('lblChosen').innerHTML = r.substring(0, at) + ': ' + r.substring(at + 1);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Inter Account Transfer</h3>
        <table>
            <tr><td>Balance Date</td><td><dxe:ASPxDateEdit ID="dtDate" runat="server" /></td>
                <td>Transfer Date</td><td><dxe:ASPxDateEdit ID="dtTransferDate" runat="server" /></td></tr>
            <tr><td>Source Account</td><td><asp:DropDownList ID="cmbSourceAc" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbSourceAc_SelectedIndexChanged" /></td>
                <td>Target Account</td><td><asp:DropDownList ID="cmbTargetAc" runat="server" onchange="Page_Load()" /></td></tr>
            <tr id="trTargetAc"><td>Other Account</td><td colspan="3">
                <asp:TextBox ID="txtTargetAc" runat="server" autocomplete="off"
                    onkeyup="CallAjax(this,'GenericAjaxList',event,'select top 10 MainAccount_AccountCode, MainAccount_Name from Master_MainAccount where MainAccount_Name like @text order by MainAccount_Name')" />
                <asp:HiddenField ID="txtTargetAc_hidden" runat="server" /></td></tr>
            <tr><td>Residual Account</td><td><asp:DropDownList ID="cmbResidualTargetAc" runat="server" /></td>
                <td>Target Currency</td><td><asp:DropDownList ID="cmbTargetCurrency" runat="server" /><asp:HiddenField ID="hdnTargetCurrency" runat="server" /></td></tr>
            <tr><td>Portion (%)</td><td><asp:TextBox ID="txtSourceAmount" runat="server" /></td>
                <td>Start Amount</td><td><asp:TextBox ID="txtStartAmount" runat="server" />
                <asp:RadioButton ID="radDebit" runat="server" GroupName="DrCr" Text="Debit" Checked="true" />
                <asp:RadioButton ID="radCredit" runat="server" GroupName="DrCr" Text="Credit" /></td></tr>
            <tr><td>Clients</td><td colspan="3">
                <asp:RadioButton ID="rdbClientALL" runat="server" GroupName="Clients" Text="All" Checked="true" />
                <asp:RadioButton ID="radPOAClient" runat="server" GroupName="Clients" Text="POA Clients" />
                <asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="Clients" Text="Selected" onclick="StartPick('Clients')" /></td></tr>
            <tr><td>By</td><td colspan="3"><asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged()">
                <asp:ListItem Value="0">Branch</asp:ListItem>
                <asp:ListItem Value="1">Group</asp:ListItem>
            </asp:DropDownList></td></tr>
            <tr id="trGroupType"><td>Group Type</td><td colspan="3"><asp:DropDownList ID="ddlgrouptype" runat="server" />
                <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="Groups" Text="All" Checked="true" />
                <asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="Groups" Text="Selected" onclick="StartPick('Group')" /></td></tr>
            <tr id="trBranch"><td>Branch</td><td colspan="3">
                <asp:RadioButton ID="rdbranchAll" runat="server" GroupName="Branches" Text="All" Checked="true" />
                <asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="Branches" Text="Selected" onclick="StartPick('Branch')" /></td></tr>
        </table>
        <div id="divPick">
            <span id="lblPickKind"></span>: <input type="text" id="txtPick" autocomplete="off" onkeyup="CallAjax(this,'GenericAjaxList',event,PickQuery())" />
            <input type="hidden" id="txtPick_hidden" />
            <input type="button" value="Add" onclick="AddPick()" /> <input type="button" value="Done" onclick="DonePick()" />
            <span id="lblPicked"></span>
        </div>
        <span id="lblChosen"></span>
        <asp:Button ID="btnhide" runat="server" OnClick="btnhide_Click" style="display:none" />
        <asp:Button ID="btnShow" runat="server" Text="Show" OnClick="btnShow_Click" />
        <div id="divResult">
            <asp:GridView ID="grdDematProcessing" runat="server" AutoGenerateColumns="false" AllowSorting="true" ShowFooter="true"
                OnSorting="grdDematProcessing_Sorting" OnRowDataBound="grdDematProcessing_RowDataBound" OnRowCreated="grdDematProcessing_RowCreated">
                <FooterStyle BackColor="#336699" />
                <Columns>
                    <asp:TemplateField>
                        <HeaderTemplate><asp:CheckBox ID="cbSelectAll" runat="server" /></HeaderTemplate>
                        <ItemTemplate><asp:CheckBox ID="ChkDelivery" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Client" SortExpression="Client"><ItemTemplate>
                        <%# Eval("Client") %>
                        <asp:Label ID="lblSubAccID" runat="server" Text='<%# Eval("SubAccountID") %>' style="display:none" />
                        <asp:Label ID="lblBranchID" runat="server" Text='<%# Eval("BranchID") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Source Bal" SortExpression="SourceBalance" ItemStyle-HorizontalAlign="Right"><ItemTemplate>
                        <asp:Label ID="lblCredit" runat="server" Text='<%# Eval("SourceBalance") %>' />
                    </ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Target Bal" SortExpression="TBalance" ItemStyle-HorizontalAlign="Right"><ItemTemplate>
                        <asp:Label ID="lbltBalance" runat="server" Text='<%# Eval("TBalance") %>' />
                        <asp:Label ID="lblrAccount" runat="server" Text='<%# Eval("RAccount") %>' style="display:none" />
                        <asp:Label ID="lblrBalance" runat="server" Text='<%# Eval("RBalance") %>' style="display:none" />
                        <asp:Label ID="lbltnarr" runat="server" Text='<%# Eval("TNarr") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Amount" SortExpression="Amount"><ItemTemplate>
                        <asp:TextBox ID="txtStock" runat="server" Text='<%# Eval("Amount") %>' />
                        <asp:Label ID="lblDRCR" runat="server" Text='<%# Eval("DrCr") %>' style="display:none" />
                    </ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
            <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
        </div>
    </form>
</body>
</html>
