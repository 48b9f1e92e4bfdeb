<%@ Page Language="C#" Inherits="X.FCKeditor.FileManager.FolderLister" %>
<html>
<head>
	<title>Files</title>
	<script type="text/javascript">
		function showFolder(path, folder) { parent.showFolder(path, folder); }
		function selectFile(url) { parent.selectFile(url); }
		function previewImage(e, url, show) {
			var image = document.getElementById('preview');
			image.src = url;
			image.style.left = (e.clientX + 16) + 'px';
			image.style.top = (e.clientY + 16) + 'px';
			image.style.display = show ? '' : 'none';
		}
	</script>
</head>
<body>
	<form id="form1" runat="server">
		<asp:Table ID="TableFolderLister" runat="server" Width="100%" style="cursor: pointer">
			<asp:TableHeaderRow>
				<asp:TableHeaderCell />
				<asp:TableHeaderCell Text="Name" />
				<asp:TableHeaderCell Text="Size" />
				<asp:TableHeaderCell Text="Category" />
				<asp:TableHeaderCell Text="Modified" />
			</asp:TableHeaderRow>
		</asp:Table>
	</form>
	<img id="preview" alt="" style="position: absolute; display: none; max-width: 200px" />
</body>
</html>
