/*
 * Default settings for the file manager and editor, plus two regular expressions that are matched
 * against the end of file names or extensions.
 */
namespace X.FCKeditor
{
  sealed class Constants
  {
    public const string DEFAULT_UserFileUploaderUrl = "~/FCKeditor/FileManager/Uploader.aspx";
    public const string DEFAULT_UserFileBrowserUrl = "~/FCKeditor/FileManager/Browser.html";
    public const string DEFAULT_UserFilePath = "~/FCK_UserFiles/";
    public const int DEFAULT_UserFileMaxSize = 200;
    /// <summary>
    /// Pattern tested against the end of an uploaded file's name; a match on any listed extension
    /// is meant to refuse the file.
    /// </summary>
    public const string DEFAULT_UserFileDeniedExtensions = ".(asp|aspx|asmx|ashx|axd|svc|rem|soap|cshtml|vbhtml|asa|cer|cdx|shtml|shtm|stm|config)$";

    public const string DEFAULT_BasePath = "~/FCKeditor/";
    public const string DEFAULT_ToolbarSet = "Basic";
    /// <summary>
    /// FolderLister matches a lowercased extension, dot included, against this list; a match
    /// selects an icon named after the extension, and anything else gets a default icon.
    /// </summary>
    public const string AvailableIconExts = ".(7z|ai|avi|bmp|cr2|crw|cs|dcr|dll|doc|exe|fla|gif|htm|html|icl|icn|ico|jp2|jpg|js|mdb|mp3|mrw|pcd|pcx|pdf|pic|png|ppt|psd|psp|rar|raw|rdp|sgi|swf|tga|tif|txt|vsd|wma|wmf|wmv|xls|xml|zip)$";
  }
}
