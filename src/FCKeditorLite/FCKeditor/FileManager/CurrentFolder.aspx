<%@ Page Language="C#" Inherits="X.FCKeditor.FileManager.CurrentFolder" %>
<html>
<head>
	<title>Current folder</title>
	<script type="text/javascript">
		function OnCreateFolderCompleted(ok, message) { parent.OnCreateFolderCompleted(ok, message); }
	</script>
</head>
<body>
	<form id="form1" runat="server">
		Current folder: <asp:Label ID="LabelCurrentFolder" runat="server" Text="/" />
		<asp:HiddenField ID="HiddenFieldCurrentFolder" runat="server" />
		<asp:Panel ID="PanelFolderCreator" runat="server">
			<asp:TextBox ID="TextBoxCreateFolder" runat="server" />
			<asp:Button ID="ButtonCreateFolder" runat="server" Text="Create folder" OnClick="ButtonCreateFolder_Click" />
		</asp:Panel>
		<asp:Label ID="LabelScriptContainer" runat="server" />
	</form>
</body>
</html>
