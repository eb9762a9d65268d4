<%@ WebService Language="C#" CodeBehind="LeadPopup.asmx.cs" Class="ObmeMex.WebServices.LeadPopup" %>
