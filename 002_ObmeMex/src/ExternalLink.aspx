<%@ Page Language="C#" AutoEventWireup="false" Inherits="ObmeMex.ExternalLink" %>
<!DOCTYPE html>
<html>
<head><title>Redirecting</title></head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
