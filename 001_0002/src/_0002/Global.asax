<%@ Application Inherits="_0002.Global" %>
