<%@ Page language="c#" Inherits="StyledUploadBar.UploadProgressBar" AutoEventWireup="false" %>
<html>
<head>
<title>Upload progress</title>
<style type="text/css">
.progressBarTable { width: 100%; border: 1px solid #036; }
.progressBarCell { background-color: #369; color: #fff; }
.progressBarFillerCell { background-color: #fff; color: #036; }
</style>
</head>
<body>
<form id="Form1" runat="server">
File: <asp:Label id="lblFileName" runat="server" /><br />
<asp:PlaceHolder id="plcProgressBar" runat="server" />
<asp:Label id="lblBytesRead" runat="server" /> of <asp:Label id="lblBytesTotal" runat="server" />
</form>
</body>
</html>
