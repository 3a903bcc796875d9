<%@ Application Inherits="InlineUpload2.Global" %>
