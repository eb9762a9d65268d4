<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObmeMex.migrate" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>migrate</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
