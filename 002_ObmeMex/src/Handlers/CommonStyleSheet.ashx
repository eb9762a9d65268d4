<%@ WebHandler Language="C#" Class="ObmeMex.Handlers.CommonStyleSheet" %>
