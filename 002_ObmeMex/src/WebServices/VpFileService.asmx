<%@ WebService Language="C#" CodeBehind="VpFileService.cs" Class="ObmeMex.WebServices.VpFileService" %>
