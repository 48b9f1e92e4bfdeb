/*
 * Lets the property grid edit a string in a modal dialog with a multi-line text box and OK and
 * Cancel buttons. GetEditStyle reports Modal, and EditValue builds the form and shows it. It uses
 * the designer's editor service when the provider supplies one, or a plain ShowDialog otherwise.
 * It returns the typed text only when the dialog ends with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace X.FCKeditor
{
	/// <summary>
	/// 自定义配置的编辑器，在属性窗口中以多行文本编辑 CustomConfiguration
	/// </summary>
	public sealed class CustomConfigurationEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (Form form = new Form())
			{
				TextBox textBox = new TextBox();
				textBox.Multiline = true;
				textBox.AcceptsReturn = true;
				textBox.ScrollBars = ScrollBars.Both;
				textBox.Dock = DockStyle.Fill;
				// A non-string value gives null here, so the box opens empty.
				textBox.Text = value as string;

				Button buttonOK = new Button();
				buttonOK.Text = "OK";
				buttonOK.DialogResult = DialogResult.OK;
				buttonOK.Dock = DockStyle.Bottom;

				Button buttonCancel = new Button();
				buttonCancel.Text = "Cancel";
				buttonCancel.DialogResult = DialogResult.Cancel;
				buttonCancel.Dock = DockStyle.Bottom;

				form.Text = "CustomConfiguration";
				form.Controls.Add(textBox);
				form.Controls.Add(buttonOK);
				form.Controls.Add(buttonCancel);
				form.AcceptButton = buttonOK;
				form.CancelButton = buttonCancel;

				//在属性窗口中由其编辑服务显示对话框
				IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				// With no provider or no editor service, as in tests, the form runs its own modal
				// loop.
				DialogResult result = service == null ? form.ShowDialog() : service.ShowDialog(form);
				// Cancel, Escape or closing the window all return the incoming value unchanged.
				return result == DialogResult.OK ? textBox.Text : value;
			}
		}
	}
}
