<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.ControlJavaScript" %>
