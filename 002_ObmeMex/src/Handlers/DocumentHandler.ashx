<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.DocumentHandler" %>
