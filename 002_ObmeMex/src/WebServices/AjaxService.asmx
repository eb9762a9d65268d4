<%@ WebService Language="C#" CodeBehind="AjaxService.asmx.cs" Class="ObmeMex.WebServices.AjaxService" %>
