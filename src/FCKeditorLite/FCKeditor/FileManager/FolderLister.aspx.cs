/*
 * Page that lists one folder of user files as table rows: first a ".." row to the parent, then
 * each subfolder, then each file. The folder comes from the "folder" query value, or else from the
 * configured root plus the "Type" value. Folder rows call showFolder with the folder's full
 * virtual path and its path relative to the root. File rows call selectFile with the resolved URL,
 * and image rows also preview on hover. Icons are resources embedded in the assembly.
 */
namespace X.FCKeditor.FileManager
{
	using System;
  using System.Web;
  using System.Text.RegularExpressions;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.UI.WebControls.WebParts;

  using System.IO;

  public class FolderLister : System.Web.UI.Page
  {
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.UI.WebControls.Table TableFolderLister;

    private string resourceType;
    private Config configManager;

    protected void Page_Load(object sender, System.EventArgs e)
    {
      resourceType = Request["Type"];
      configManager = new Config(Request["Config"]);

      string path;
      // A missing or empty folder value falls back to the root folder for the resource type, for
      // example "~/FCK_UserFiles/Image/".
      if (Request["folder"] == null || Request["folder"] == string.Empty)
      {
        path = configManager.UserFilePath;
        path += resourceType + "/";
      }
      else
      {
        path = Request["folder"];
      }
      loadFolderContents(path);
    }

    /// <summary>
    /// Order matters: the table is cleared first, and rows are added in display order, with the
    /// parent row, then the folders, then the files.
    /// </summary>
    private void loadFolderContents(string path)
    {
      initListTable();
      loadParentFolder(path);
      loadFolders(path);
      loadFiles(path);
    }

    /// <summary>
    /// 创建一行五列的Table Row
    /// </summary>
    /// <param name="data">文件或目录信息</param>
    /// <returns></returns>
    private static TableRow createTableRow(FolderFileInfo data)
    {
      TableRow row = new TableRow();

      TableCell c1 = new TableCell();
      System.Web.UI.WebControls.Image image = new System.Web.UI.WebControls.Image();
      image.Height = image.Width = Unit.Pixel(16);
      image.ImageUrl = data.Icon;
      c1.Controls.Add(image);


      TableCell c2 = new TableCell();
      c2.Text = HttpUtility.HtmlEncode(data.Name);

      TableCell c3 = new TableCell();
      c3.Text = data.Size;
      c3.HorizontalAlign = HorizontalAlign.Right;

      TableCell c4 = new TableCell();
      c4.Text = data.Category;

      TableCell c5 = new TableCell();
      c5.Text = data.ModifyTime;

      row.Cells.Add(c1);
      row.Cells.Add(c2);
      row.Cells.Add(c3);
      row.Cells.Add(c4);
      row.Cells.Add(c5);

      return row;
    }

    /// <summary>
    /// The first row is kept and every row after it is removed.
    /// </summary>
    private void initListTable()
    {
      while (TableFolderLister.Rows.Count > 1)
      {
        TableFolderLister.Rows.RemoveAt(1);
      }
    }

    private void loadParentFolder(string path)
    {
      // Trims the trailing slash and cuts after the previous slash: "~/FCK_UserFiles/Image/a/"
      // gives "~/FCK_UserFiles/Image/". At the root itself, the parent is the root.
      string parentPath = path == configManager.UserFilePath
        ? path
        : path.Substring(0, path.TrimEnd("/".ToCharArray()).LastIndexOf("/") + 1);

      FolderFileInfo data = new FolderFileInfo();
      data.Icon = GetImage("FolderParent.gif");
      data.Name = "..";

      TableRow row = createTableRow(data);
      row.Attributes.Add("onmouseover", "this.bgColor='#f7f7f7'");
      row.Attributes.Add("onmouseout", "this.bgColor='#ffffff'");
      // The second argument drops the root but keeps its final slash. With root "~/FCK_UserFiles/"
      // (16 characters), Substring(15) of "~/FCK_UserFiles/Image/" gives "/Image/". Both values
      // are encoded to fit inside single-quoted script strings.
      row.Attributes.Add("onclick", string.Format("showFolder('{0}','{1}');", HttpUtility.JavaScriptStringEncode(parentPath), HttpUtility.JavaScriptStringEncode(parentPath.Substring(configManager.UserFilePath.Length - 1))));

      TableFolderLister.Rows.Add(row);
    }

    private void loadFolders(string path)
    {
      // The virtual path is mapped to a physical directory, whose subdirectories become the rows.
      string[] dirs = Directory.GetDirectories(configManager.MapPath(Server, path));
      string childPath;
      foreach (string dirPath in dirs)
      {
        DirectoryInfo di = new DirectoryInfo(dirPath);
        FolderFileInfo data = new FolderFileInfo(GetImage("Folder.gif"), di);
        TableRow row = createTableRow(data);
        // Child paths stay virtual and end in a slash, so the same page can list them when
        // clicked.
        childPath = path + di.Name + "/";
        row.Attributes.Add("onmouseover", "this.bgColor='#f7f7f7'");
        row.Attributes.Add("onmouseout", "this.bgColor='#ffffff'");
        row.Attributes.Add("onclick", string.Format("showFolder('{0}','{1}');", HttpUtility.JavaScriptStringEncode(childPath), HttpUtility.JavaScriptStringEncode(childPath.Substring(configManager.UserFilePath.Length - 1))));

        TableFolderLister.Rows.Add(row);
      }
    }

    private void loadFiles(string path)
    {
      string[] files = Directory.GetFiles(configManager.MapPath(Server, path));
      foreach (string filePath in files)
      {
        FileInfo fi = new FileInfo(filePath);

        // The extension includes its dot and is lowercased, so ".JPG" becomes ".jpg" and the icon
        // is "jpg.gif". A file with no extension does not match and gets "default.gif".
        string ext = fi.Extension.ToLower();
        string iconUrl = System.Text.RegularExpressions.Regex.IsMatch(ext, Constants.AvailableIconExts)
          ? GetIcon(ext.Substring(1) + ".gif")
          : GetIcon("default.gif");

        FolderFileInfo data = new FolderFileInfo(iconUrl, fi);
        TableRow row = createTableRow(data);

        string fileUrl = path + fi.Name;
        // ResolveUrl turns "~/..." into an application-rooted URL, which is then URL-decoded and
        // encoded for a single-quoted script string.
        string scriptFileUrl = HttpUtility.JavaScriptStringEncode(HttpUtility.UrlDecode(ResolveUrl(fileUrl)));
        // Only rows whose category is "Image" get the hover preview calls.
        if (data.Category == "Image")
        {
          row.Attributes.Add("onmouseover", string.Format("this.bgColor='#f7f7f7';previewImage(event,'{0}',true);", scriptFileUrl));
          row.Attributes.Add("onmouseout", string.Format("this.bgColor='#ffffff';previewImage(event,'{0}',false);", scriptFileUrl));
        }
        else
        {
          row.Attributes.Add("onmouseover", "this.bgColor='#f7f7f7'");
          row.Attributes.Add("onmouseout", "this.bgColor='#ffffff'");
        }

        row.Attributes.Add("onclick", string.Format("selectFile('{0}');", scriptFileUrl));

        TableFolderLister.Rows.Add(row);
      }
    }
    /// <summary>
    /// Folder icons are resources under the images namespace of the FCKeditor assembly.
    /// </summary>
    public string GetImage(string name)
    {
      return ClientScript.GetWebResourceUrl(typeof(FCKeditor),
        string.Concat("X.FCKeditor.FileManager.images.", name));
    }
    /// <summary>
    /// File-type icons live one level deeper, under "ext", and are named like "pdf.gif".
    /// </summary>
    public string GetIcon(string name)
    {
      return ClientScript.GetWebResourceUrl(typeof(FCKeditor),
        string.Concat("X.FCKeditor.FileManager.images.ext.", name));
    }
  }

}
