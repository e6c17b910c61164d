<%@ WebService Class="BradaTro.WebServices.Outlook" %>
