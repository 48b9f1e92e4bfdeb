<%@ Page Language="C#" Inherits="X.FCKeditor.FileManager.FolderExplorer" %>
<html>
<head>
	<title>Folders</title>
	<script type="text/javascript">
		function showFolder(path, folder) { parent.showFolder(path, folder); }
	</script>
</head>
<body>
	<form id="form1" runat="server">
		<asp:TreeView ID="TreeViewUserFiles" runat="server" OnTreeNodePopulate="TreeViewUserFiles_TreeNodePopulate" />
	</form>
</body>
</html>
