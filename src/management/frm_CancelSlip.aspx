<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_CancelSlip.aspx.cs" Inherits="management_frm_CancelSlip" %>
<html>
<head runat="server">
    <title>Cancel Slip</title>
    <script type="text/javascript" src="../js/site.js"></script>
    <script type="text/javascript">
        function $id(id) { return document.getElementById(id); }

        function PageLoad() {
            $id('txtDPID').focus();
        }

        // dpid~benId~slipType~slipFrom~slipTo~remarks; slip numbers as a number, or one or two letters before it.
        function CancelSlips() {
            var arg = ['txtDPID', 'txtBenID', 'ddlSlipType', 'txtSlipFrom', 'txtSlipTo', 'txtRemarks']
                .map(function (id) { return $id(id).value; }).join('~');
            PageMethods.CancelSlip(arg, ShowResult, function (err) { $id('divResult').innerHTML = err.get_message(); });
        }

        function ShowResult(r) {
            var html;
            if (r == '-1') html = 'Invalid slip number, or the slips are not issued to this account.';
            else if (r == 'Negative Range') html = 'The last slip is below the first.';
            else if (r == '0') html = 'All slips of the range are cancelled.';
            else {
                var lists = r.split('~'), heads = ['Not issued to this account or already cancelled', 'Used', 'Partly used'];
                html = 'The other slips of the range are cancelled.';
                for (var i = 0; i < 3; i++)
                    if (lists[i] != '') html += '<h4>' + heads[i] + '</h4><p>' + lists[i] + '</p>';
            }
            $id('divResult').innerHTML = html;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
        <h3>Cancel Slip</h3>
        <table>
            <tr><td>DP ID</td><td><input type="text" id="txtDPID" /></td></tr>
            <tr><td>Account</td><td><input type="text" id="txtBenID" /></td></tr>
            <tr><td>Slip Type</td><td><select id="ddlSlipType"><option value="DIS">Delivery Instruction</option><option value="PLG">Pledge</option></select></td></tr>
            <tr><td>Slip No.</td><td><input type="text" id="txtSlipFrom" /> to <input type="text" id="txtSlipTo" /></td></tr>
            <tr><td>Remarks</td><td><input type="text" id="txtRemarks" /></td></tr>
        </table>
        <input type="button" value="Cancel Slips" onclick="CancelSlips()" />
        <div id="divResult"></div>
    </form>
</body>
</html>
