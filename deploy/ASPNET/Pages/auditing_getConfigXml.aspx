<%@ Page Language="C#" AutoEventWireup="true" Inherits="BradaTro.Web.auditing_getconfigxml" %>
<%-- The XML of an audited change (auditing_getconfigxml), written as text/xml: flag=config with configid and prev
     (true: the section before the change, false: after it), or flag=action with the user action's actionid (its
     search query). Nothing is written when the audit database does not have it. --%>
