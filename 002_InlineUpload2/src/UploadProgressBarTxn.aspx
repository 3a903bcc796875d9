<%@ Page language="c#" Inherits="InlineUpload2.UploadProgressBarTxn" AutoEventWireup="false" %>
<html>
<head>
<title>Upload progress</title>
<script type="text/javascript">var toggleList = false;</script>
</head>
<body>
<form id="Form1" runat="server"></form>
</body>
</html>
