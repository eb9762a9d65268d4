<%@ Control Language="C#" AutoEventWireup="false" Inherits="ObmeMex.Modules.Page.ProductTracking" %>
