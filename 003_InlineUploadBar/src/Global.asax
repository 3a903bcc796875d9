<%@ Application Inherits="InlineUploadBar.Global" %>
