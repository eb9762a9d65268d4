<%@ Application Inherits="ObmeMex.Global" Language="C#" %>
