<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.User.PasswordRecovery" %>
