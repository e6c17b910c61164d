<%@ WebService Class="BradaTro.WebServices.Search" %>
