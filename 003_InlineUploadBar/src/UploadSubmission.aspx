<%@ Page language="c#" Inherits="InlineUploadBar.UploadSubmission" AutoEventWireup="false" %>
<html>
<head>
<title>Inline upload bar</title>
<script type="text/javascript">
function showProgressPanel(show)
{
	document.getElementById('progressPanel').style.display = show ? '' : 'none';
}
</script>
</head>
<body>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<input type="file" id="file1" runat="server" /><br />
<input type="file" id="file2" runat="server" /><br />
<input type="file" id="file3" runat="server" /><br />
<input type="file" id="file4" runat="server" /><br />
<input type="button" id="btnUpload" value="Upload" runat="server" /><br />
<asp:TextBox id="txtResults" TextMode="MultiLine" Rows="8" Columns="70" Visible="false" runat="server" />
</form>
<div id="progressPanel" style="display: none">
<iframe name="progressFrame" width="500" height="220" frameborder="0"></iframe>
</div>
<script type="text/javascript">document.Form1 = document.getElementById('Form1');</script>
</body>
</html>
