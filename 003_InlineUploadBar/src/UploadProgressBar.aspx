<%@ Page language="c#" Inherits="InlineUploadBar.UploadProgressBar" AutoEventWireup="false" %>
<html>
<head>
<title>Upload progress</title>
<style type="text/css">
.progressBarTable { width: 100%; border: 1px solid #036; }
.progressBarCell { background-color: #369; color: #fff; }
.progressBarFillerCell { background-color: #fff; color: #036; }
</style>
<script type="text/javascript">var toggleList = false;</script>
</head>
<body>
<form id="Form1" runat="server">
File: <asp:Label id="lblFileName" runat="server" /><br />
<asp:PlaceHolder id="plcProgressBar" runat="server" />
<asp:Label id="lblBytesRead" runat="server" /> of <asp:Label id="lblBytesTotal" runat="server" />
at <asp:Label id="lblDataRate" runat="server" />/s, <asp:Label id="lblTimeRemaining" runat="server" /> left<br />
<asp:PlaceHolder id="plcAllFiles" runat="server" />
<input type="button" id="btnMore" onclick="toggleList = true;" runat="server" />
</form>
</body>
</html>
