<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.AllSitesCommonFooterJavaScript" %>
