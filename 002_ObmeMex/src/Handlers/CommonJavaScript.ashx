<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.CommonJavaScript" %>
