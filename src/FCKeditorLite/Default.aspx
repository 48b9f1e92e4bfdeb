<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Register TagPrefix="fck" Namespace="X.FCKeditor" Assembly="X.FCKeditor" %>
<script runat="server">
	protected void FCKeditor1_SaveClick(object sender, EventArgs e)
	{
		LabelSaved.Text = FCKeditor1.Value;
	}
</script>
<html>
<head><title>X.FCKeditor</title></head>
<body>
	<form id="form1" runat="server">
		<fck:FCKeditor ID="FCKeditor1" runat="server" UserFileCanCreateFolder="true" OnSaveClick="FCKeditor1_SaveClick"><p>Hello from <b>X.FCKeditor</b></p></fck:FCKeditor>
		<h3>Saved</h3>
		<asp:Label ID="LabelSaved" runat="server" />
	</form>
</body>
</html>
