<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Tradesiframe.aspx.cs" Inherits="management_Tradesiframe" %>
<html>
<head runat="server">
    <title>Import Trades (NSE Cash Market)</title>
    <script type="text/javascript" src="../js/site.js"></script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Import Trades (NSE Cash Market)</h3>
        <table>
            <tr><td>File Type</td><td>
                <asp:DropDownList ID="ddlFileList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlFileList_SelectedIndexChanged">
                    <asp:ListItem Value="0">Select</asp:ListItem>
                    <asp:ListItem Value="1">NSE Trade CSV File</asp:ListItem>
                    <asp:ListItem Value="2">NSE Online Backup File (1_P)</asp:ListItem>
                    <asp:ListItem Value="3">NSE Online Backup File</asp:ListItem>
                    <asp:ListItem Value="4">NEAT/NEATPlus trade.txt</asp:ListItem>
                    <asp:ListItem Value="5">ODIN File</asp:ListItem>
                    <asp:ListItem Value="6">NOW/BEST Txt File</asp:ListItem>
                    <asp:ListItem Value="7">Greek Txt File</asp:ListItem>
                    <asp:ListItem Value="8">NOW Old Txt File</asp:ListItem>
                    <asp:ListItem Value="9">Greek Csv File</asp:ListItem>
                    <asp:ListItem Value="10">Greek Other File</asp:ListItem>
                    <asp:ListItem Value="11">ODIN Default File</asp:ListItem>
                    <asp:ListItem Value="12">NSE Old Txt File</asp:ListItem>
                    <asp:ListItem Value="13">Trade Modification File From NCMS</asp:ListItem>
                    <asp:ListItem Value="14">RTS Csv File</asp:ListItem>
                    <asp:ListItem Value="15">OFS Trade File</asp:ListItem>
                    <asp:ListItem Value="16">FT's PT TXT Trade Files</asp:ListItem>
                    <asp:ListItem Value="17">SharePro's TXT Trade Files</asp:ListItem>
                    <asp:ListItem Value="18">MOSL's csv Files</asp:ListItem>
                    <asp:ListItem Value="19">JM Txt Files</asp:ListItem>
                    <asp:ListItem Value="20">BB Trade File</asp:ListItem>
                    <asp:ListItem Value="21">Influx NSECM Txt File</asp:ListItem>
                    <asp:ListItem Value="22">Atin Trade File</asp:ListItem>
                    <asp:ListItem Value="23">BLITZ Trade File</asp:ListItem>
                    <asp:ListItem Value="24">WinTrade File</asp:ListItem>
                    <asp:ListItem Value="25">Other Trade File</asp:ListItem>
                </asp:DropDownList>
                <asp:Label ID="lblMessage" runat="server" /></td></tr>
            <tr><td>File</td><td><asp:FileUpload ID="OFDSelectFile" runat="server" /></td></tr>
        </table>
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
        <p><asp:Label ID="importstatus" runat="server" /></p>
        <table><tr id="trYesNo" runat="server"><td>
            <asp:Label ID="lblYesNo" runat="server" />
            <asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" />
            <asp:Button ID="btnNo" runat="server" Text="No" OnClick="btnNo_Click" />
        </td></tr></table>
        <asp:HiddenField ID="hdnDate" runat="server" />
        <div id="divCust" runat="server"></div>
        <div id="divStatus" runat="server"></div>
    </form>
</body>
</html>
