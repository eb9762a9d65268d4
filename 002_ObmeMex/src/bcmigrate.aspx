<%@ Page Language="C#" AutoEventWireup="true" Inherits="ObmeMex.bcmigrate" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>bcmigrate</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
