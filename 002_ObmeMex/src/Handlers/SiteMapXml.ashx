<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.SiteMapXml" %>
