<%@ Page language="c#" Inherits="SimpleUploadBar.UploadProgressBar" AutoEventWireup="false" %>
<html>
<head><title>Upload progress</title></head>
<body>
<form id="Form1" runat="server">
File: <asp:Label id="lblFileName" runat="server" /><br />
Read: <asp:Label id="lblBytesRead" runat="server" /> bytes<br />
Total: <asp:Label id="lblBytesTotal" runat="server" /> bytes<br />
Percentage: <asp:Label id="lblPercentage" runat="server" />%
</form>
</body>
</html>
