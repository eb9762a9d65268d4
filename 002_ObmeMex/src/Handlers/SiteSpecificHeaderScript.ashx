<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.SiteSpecificHeaderScript" %>
