<%@ Page language="c#" Inherits="StyledUploadBar.Upload" AutoEventWireup="false" %>
<html>
<head><title>Styled upload bar</title></head>
<body>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<input type="file" id="file1" runat="server" /><br />
<input type="file" id="file2" runat="server" /><br />
<input type="file" id="file3" runat="server" /><br />
<input type="file" id="file4" runat="server" /><br />
<input type="button" id="btnUpload" value="Upload" runat="server" /><br />
<asp:TextBox id="txtResults" TextMode="MultiLine" Rows="8" Columns="70" Visible="false" runat="server" />
</form>
<script type="text/javascript">document.Form1 = document.getElementById('Form1');</script>
</body>
</html>
