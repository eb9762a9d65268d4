<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.RobotsTxt" %>
