<%@ Page language="c#" Inherits="SimpleUploadBar.Upload" AutoEventWireup="false" %>
<html>
<head><title>Simple upload bar</title></head>
<body>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<input type="file" id="file1" runat="server" />
<input type="button" id="btnUpload" value="Upload" runat="server" />
</form>
<script type="text/javascript">document.Form1 = document.getElementById('Form1');</script>
</body>
</html>
