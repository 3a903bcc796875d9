<%@ Application Inherits="StyledUploadBar.Global" %>
