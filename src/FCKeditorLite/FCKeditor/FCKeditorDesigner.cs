/*
 * Builds the design-time preview of the editor control: a grey title bar showing the control's ID
 * above a white area that holds the control's current value, sized to the control.
 */
namespace X.FCKeditor
{
  using System.Windows.Forms;
  using System.Web;
  using System.Web.UI.Design;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;

  sealed class FCKeditorDesigner : ControlDesigner
  {
    public FCKeditorDesigner()
    {
    }
    public override string GetDesignTimeHtml()
    {
      FCKeditor ctrl = (FCKeditor)Component;

      string controlTitle = string.Format(
        "<div style='height:20px;background-color:#d4d0c8'><B>{0}</B> "
        + "- [FCKeditor ASP.NET 2.0 WebControl &copy author@example.com]</div>", ctrl.ID);

      // Width and Height go into the CSS as their string forms, and Value is inserted into the
      // inner div without encoding, so its HTML renders in the preview.
      return string.Format("<div style='width:{0};height:{1};border:1px solid #d4d0c8;"
      + "font-size: 12px;line-height: 16px;font-family: Tahoma, 宋体, Serif, Sans-Serif;"
      + "background-color: #ebeadb;'>" + controlTitle
        + "<div style='margin:5px;background-color: #ffffff;height:100%;'>{2}</div></div>",
        ctrl.Width, ctrl.Height, ctrl.Value);
    }
  }
}
