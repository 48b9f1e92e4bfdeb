/*
 * Shows the user folders as a tree that is filled on demand. Page_Load rebuilds Config from the
 * request's Config token on every load and adds a root node for UserFilePath on the first one.
 * Expanding a node raises TreeNodePopulate, which lists its subfolders through Config.MapPath.
 * Each node links to a client showFolder call with its virtual path and its path below the root.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.IO;

namespace X.FCKeditor.FileManager
{
	public class FolderExplorer : Page
	{
		string resourceType;
		Config configManager;
		protected HtmlForm form1;
		protected TreeView TreeViewUserFiles;

		protected void Page_Load(object sender, EventArgs e)
		{
			resourceType = Request["Type"];
			// Rebuilt on postbacks too, since populating nodes needs it.
			configManager = new Config(Request["Config"]);

			TreeViewUserFiles.NodeStyle.ImageUrl = GetImage("Folder.gif");

			if (!Page.IsPostBack)
			{
				initRootNode();
			}
		}

		private void initRootNode()
		{
			TreeNode root = new TreeNode("/", configManager.UserFilePath);
			root.SelectAction = TreeNodeSelectAction.Select;
			// The second argument keeps only the last slash of UserFilePath: ~/files/ gives "/"
			// for the root and ~/files/Image/ gives "/Image/".
			root.NavigateUrl = string.Format("javascript:showFolder('{0}','{1}');", encodeLinkArgument(root.Value), encodeLinkArgument(root.Value.Substring(configManager.UserFilePath.Length - 1)));
			root.ToolTip = root.ValuePath;
			root.Expanded = true;
			root.PopulateOnDemand = true;
			TreeViewUserFiles.Nodes.Add(root);
		}

		private void loadNodes(TreeNode node)
		{
			string[] subDirs = getSubDirectoryNames(node.Value);
			for (int i = 0; i < subDirs.Length; i++)
			{
				// Child values keep the trailing-slash form that the Substring above relies on.
				TreeNode subNode = new TreeNode(subDirs[i], node.Value + subDirs[i] + "/");
				subNode.NavigateUrl = string.Format("javascript:showFolder('{0}','{1}');", encodeLinkArgument(subNode.Value), encodeLinkArgument(subNode.Value.Substring(configManager.UserFilePath.Length - 1)));
				subNode.Expanded = true;
				subNode.PopulateOnDemand = true;
				node.ChildNodes.Add(subNode);
			}
		}

		private string[] getSubDirectoryNames(string path)
		{
			// A folder outside UserFilePath throws a 403; the full paths returned are cut to their
			// last segment.
			string[] dirs = Directory.GetDirectories(configManager.MapPath(Server, path));
			for (int i = 0; i < dirs.Length; i++)
			{
				dirs[i] = dirs[i].Substring(dirs[i].LastIndexOf(Path.DirectorySeparatorChar) + 1);
			}
			return dirs;
		}

		/// <summary>
		/// javascript: 链接中的字符串参数；浏览器先对链接做百分号解码，所以 % 写成 %25
		/// </summary>
		private static string encodeLinkArgument(string s)
		{
			return HttpUtility.JavaScriptStringEncode(s).Replace("%", "%25");
		}

		public string GetImage(string name)
		{
			return ClientScript.GetWebResourceUrl(typeof(FCKeditor), "X.FCKeditor.FileManager.images." + name);
		}

		protected void TreeViewUserFiles_TreeNodePopulate(object sender, TreeNodeEventArgs e)
		{
			loadNodes(e.Node);
		}
	}
}
