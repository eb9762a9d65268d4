<%@ WebService Language="C#" CodeBehind="CacheService.asmx.cs" Class="ObmeMex.WebServices.CacheService" %>
