<%@ WebService Class="BradaTro.WebServices.Send" %>
