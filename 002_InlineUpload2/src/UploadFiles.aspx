<%@ Page language="c#" Inherits="InlineUpload2.UploadFiles" AutoEventWireup="false" %>
<html>
<head>
<title>Inline upload</title>
<script type="text/javascript">
function DisplayPanel(name)
{
	document.getElementById('panelForm').style.display = name == 'panelForm' ? '' : 'none';
	document.getElementById('panelProgress').style.display = name == 'panelProgress' ? '' : 'none';
}
function UpdateProgressBar(fileName, fileList, percentage, timeLeft, dataRate, bytesRead, bytesTotal)
{
	document.getElementById('fileName').textContent = fileName;
	document.getElementById('fileList').innerHTML = fileList;
	document.getElementById('bar').style.width = percentage + '%';
	document.getElementById('percentage').textContent = percentage + '%';
	document.getElementById('timeLeft').textContent = timeLeft;
	document.getElementById('dataRate').textContent = dataRate;
	document.getElementById('bytesRead').textContent = bytesRead;
	document.getElementById('bytesTotal').textContent = bytesTotal;
}
</script>
</head>
<body>
<form id="Form1" method="post" enctype="multipart/form-data" runat="server">
<div id="panelForm">
<input type="file" id="file1" runat="server" /><br />
<input type="file" id="file2" runat="server" /><br />
<input type="file" id="file3" runat="server" /><br />
<input type="file" id="file4" runat="server" /><br />
<input type="button" id="btnUpload" value="Upload" runat="server" /><br />
<asp:TextBox id="txtResults" TextMode="MultiLine" Rows="8" Columns="70" Visible="false" runat="server" />
</div>
</form>
<div id="panelProgress" style="display: none">
File: <span id="fileName"></span><br />
<div style="width: 400px; border: 1px solid #036"><div id="bar" style="width: 0; background-color: #369">&nbsp;</div></div>
<span id="percentage"></span>: <span id="bytesRead"></span> of <span id="bytesTotal"></span>
at <span id="dataRate"></span>/s, <span id="timeLeft"></span> left<br />
<span id="fileList"></span>
</div>
<iframe name="progressFrame" style="display: none"></iframe>
<script type="text/javascript">document.Form1 = document.getElementById('Form1');</script>
</body>
</html>
