<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_WelcomeLetter.aspx.cs" Inherits="management_frm_WelcomeLetter" %>
<html>
<head runat="server">
    <title>Welcome Letter</title>
    <script type="text/javascript" src="../js/site.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <h3>Welcome Letter</h3>
    </form>
</body>
</html>
