<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.CampaignHandler" %>
