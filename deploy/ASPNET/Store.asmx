<%@ WebService Class="BradaTro.WebServices.Store" %>
