<%@ Page Language="C#" AutoEventWireup="true" CodeFile="CdslClient_general.aspx.cs" Inherits="management_CdslClient_general" %>
<html>
<head runat="server">
    <title>CDSL Client - General</title>
    <script type="text/javascript" src="../js/site.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:SqlDataSource ID="ClientSource" runat="server" ConnectionString="<%$ ConnectionStrings:crmConnectionString %>"
            SelectCommand="select cdslclients_boid, cdslclients_BenAccountNumber, cdslclients_FirstHolderName, cdslclients_PAN, cdslclients_AccountStatus, cdslclients_OpeningDate from master_cdslclients where cdslclients_boid = @boid">
            <SelectParameters>
                <asp:SessionParameter Name="boid" SessionField="CdslClients_BOID" Type="String" />
            </SelectParameters>
        </asp:SqlDataSource>
        <asp:DetailsView ID="ClientDetails" runat="server" DataSourceID="ClientSource" AutoGenerateRows="false" EmptyDataText="No client found.">
            <Fields>
                <asp:BoundField DataField="cdslclients_boid" HeaderText="BOID" />
                <asp:BoundField DataField="cdslclients_BenAccountNumber" HeaderText="Ben Account Number" />
                <asp:BoundField DataField="cdslclients_FirstHolderName" HeaderText="First Holder" />
                <asp:BoundField DataField="cdslclients_PAN" HeaderText="PAN" />
                <asp:BoundField DataField="cdslclients_AccountStatus" HeaderText="Status" />
                <asp:BoundField DataField="cdslclients_OpeningDate" HeaderText="Opened On" DataFormatString="{0:dd-MM-yyyy}" />
            </Fields>
        </asp:DetailsView>
    </form>
</body>
</html>
