<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.AllSitesCommonJavaScript" %>
