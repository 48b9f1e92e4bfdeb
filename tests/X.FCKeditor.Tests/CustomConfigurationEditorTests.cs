/*
 * Checks that the CustomConfiguration property of FCKeditor is bound to a modal editor, and that
 * the editor returns the typed text on OK and the original value on Cancel. The edit helper drives
 * the real dialog by hooking Application.Idle, which fires once the modal loop is pumping. From
 * there it takes the newest visible open form, records and replaces the text, and clicks the
 * accept or cancel button.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace X.FCKeditor.Tests
{
	public sealed class CustomConfigurationEditorTests
	{
		[Fact]
		public void EditsCustomConfigurationAsMultiLineText()
		{
			PropertyDescriptor property = TypeDescriptor.GetProperties(typeof(FCKeditor))["CustomConfiguration"];
			UITypeEditor editor = (UITypeEditor)property.GetEditor(typeof(UITypeEditor));
			Assert.Equal(UITypeEditorEditStyle.Modal, editor.GetEditStyle());

			Assert.Equal("FCKConfig.A = 1;\r\nFCKConfig.B = 2;", edit(editor, "FCKConfig.A = 1;", "FCKConfig.A = 1;\r\nFCKConfig.B = 2;", true));
			Assert.Equal("FCKConfig.A = 1;", edit(editor, "FCKConfig.A = 1;", "typed, then cancelled", false));
		}

		static object edit(UITypeEditor editor, string value, string typed, bool ok)
		{
			string shown = null;
			EventHandler type = null;
			type = delegate
			{
				Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
				if (form == null || !form.Visible) return;
				// Unhooked before acting, so later idle events cannot click a second time.
				Application.Idle -= type;
				TextBox textBox = form.Controls.OfType<TextBox>().Single();
				shown = textBox.Text;
				textBox.Text = typed;
				((Button)(ok ? form.AcceptButton : form.CancelButton)).PerformClick();
			};
			Application.Idle += type;
			// Null context and provider make EditValue fall back to form.ShowDialog, whose message
			// loop raises Idle.
			object result = editor.EditValue(null, null, value);
			Assert.Equal(value, shown);
			return result;
		}
	}
}
