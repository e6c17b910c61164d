<%@ Page Language="C#" AutoEventWireup="true" EnableViewState="false" Inherits="BradaTro.Web.MailBody" %>
<%-- The body of an archived message (MailBody), written by the page itself: body.aspx?id=<message id>&connectionId=<store guid>
     [&noimages=true][&print=true&cp=<code page>]; the message view loads it into its iframe. --%>
