<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.ProductDetail.Questionnaire" %>
<div class="questionnaireModule"><asp:Literal ID="ltlQuestionnaireSection" runat="server" /></div>
