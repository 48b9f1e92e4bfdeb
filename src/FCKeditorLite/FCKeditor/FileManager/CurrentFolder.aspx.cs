/*
 * Page that shows the current folder of the file manager and lets the user create a subfolder in
 * it. On first load it builds the folder label from the "Type" query value and copies it into a
 * hidden field. The create button rebuilds the physical path from the configured user file root
 * plus that hidden value, and then makes the directory. It reports each outcome to the browser by
 * writing a script call into a label.
 */
namespace X.FCKeditor.FileManager
{
  using System;
  using System.Web;
  using System.Web.UI;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls;
  using System.Web.UI.WebControls.WebParts;

  using System.IO;

  public class CurrentFolder : System.Web.UI.Page
  {
    /// <summary>
    /// Each outcome of the create button is reported by emitting this call, with a boolean literal
    /// for success and a message in quotes.
    /// </summary>
    private const string scriptHelper_Message = "<script type='text/javascript' language='javascript'>OnCreateFolderCompleted({0},'{1}');</script>";

    private string resourceType;
    private Config configManager;

    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.WebControls.HiddenField HiddenFieldCurrentFolder;
    protected System.Web.UI.WebControls.Label LabelCurrentFolder;
    protected System.Web.UI.WebControls.Panel PanelFolderCreator;
    protected System.Web.UI.WebControls.TextBox TextBoxCreateFolder;
    protected System.Web.UI.WebControls.Button ButtonCreateFolder;
    protected System.Web.UI.WebControls.Label LabelScriptContainer;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      resourceType = Request["Type"];
      configManager = new Config(Request["Config"]);

      // The label and hidden field are set only on first load, so their values survive later
      // postbacks.
      if (!Page.IsPostBack)
      {
        PanelFolderCreator.Visible = configManager.UserFileCanCreateFolder;

        // The resource type and a slash are appended to whatever text the label already holds.
        LabelCurrentFolder.Text += resourceType + "/";
        HiddenFieldCurrentFolder.Value = LabelCurrentFolder.Text;
      }
    }
    
    public string GetImage(string name)
    {
      return ClientScript.GetWebResourceUrl(typeof(FCKeditor),
        string.Concat("X.FCKeditor.FileManager.images.", name));
    }

    protected void ButtonCreateFolder_Click(object sender, System.EventArgs e)
    {
      try
      {
        // The root's trailing slash is removed before joining. With root "~/FCK_UserFiles/",
        // hidden value "/Image/" and input " new ", the path is "~/FCK_UserFiles/Image/new".
        string path = configManager.UserFilePath.TrimEnd("/".ToCharArray())
          + HiddenFieldCurrentFolder.Value + TextBoxCreateFolder.Text.Trim();
        LabelCurrentFolder.Text = HiddenFieldCurrentFolder.Value;

        string fullPath = configManager.MapPath(Server, path);
        if (Directory.Exists(fullPath))
        {
          LabelScriptContainer.Text = string.Format(scriptHelper_Message, "false", "目录已经存在。");
        }
        else
        {
          Directory.CreateDirectory(fullPath);

          TextBoxCreateFolder.Text = string.Empty;
          LabelScriptContainer.Text = string.Format(scriptHelper_Message, "true", "创建目录成功。");
        }
      }
      catch (Exception ex)
      {
        // Any failure, including an invalid name, goes back through the same callback with false
        // and the exception message.
        LabelScriptContainer.Text = string.Format(scriptHelper_Message, "false", ex.Message);
      }
    }
  }
}
