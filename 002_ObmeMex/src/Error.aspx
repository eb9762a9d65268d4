<%@ Page Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Error" %>
<!DOCTYPE html>
<html>
<head><title>Error</title></head>
<body>
    <form id="frmError" runat="server">
        <h1>An error occurred</h1>
        <p><asp:Literal ID="ltlMessage" runat="server" /></p>
        <pre><asp:Literal ID="ltlException" runat="server" /></pre>
    </form>
</body>
</html>
