/*
 * Carries the four file-manager settings between pages as a protected, URL-safe token.
 * GetEncodeConfig joins the settings as "Key=value" pairs separated by colons and protects the
 * bytes with MachineKey, using the class's full name as purpose. It then URL-token encodes and
 * URL-encodes the result, and the string constructor reverses each step and assigns the recognized
 * pairs. MapPath confines virtual paths to UserFilePath.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;

namespace X.FCKeditor.FileManager
{
	internal sealed class Config
	{
		const string Key_UserFilePath = "UserFilePath=";

		const string Key_UserFileMaxSize = "UserFileMaxSize=";

		const string Key_UserFileDeniedExtensions = "UserFileDeniedExtensions=";

		const string Key_UserFileCanCreateFolder = "UserFileCanCreateFolder=";

		private bool userFileCanCreateFolder;

		private string userFilePath = Constants.DEFAULT_UserFilePath;
		public string UserFilePath
		{
			get { return userFilePath; }
			set { userFilePath = value; }
		}

		private int userFileMaxSize = Constants.DEFAULT_UserFileMaxSize;
		public int UserFileMaxSize
		{
			get { return userFileMaxSize; }
			set { userFileMaxSize = value; }
		}

		private string userFileDeniedExtensions = Constants.DEFAULT_UserFileDeniedExtensions;
		public string UserFileDeniedExtensions
		{
			get { return userFileDeniedExtensions; }
			set { userFileDeniedExtensions = value; }
		}

		public bool UserFileCanCreateFolder
		{
			get { return userFileCanCreateFolder; }
			set { userFileCanCreateFolder = value; }
		}

		public Config() { }

		public Config(string path, int size, string exts, bool canCreate)
		{
			this.userFilePath = path;
			this.userFileMaxSize = size;
			this.userFileDeniedExtensions = exts;
			this.userFileCanCreateFolder = canCreate;
		}

		public Config(string encodeConfig)
		{
			// A token that fails Unprotect throws, so no setting is used; values must not contain
			// ':', and keys absent from the token keep their field defaults.
			string[] s = System.Text.Encoding.Default.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(HttpUtility.UrlDecode(encodeConfig)), typeof(Config).FullName)).Split(":".ToCharArray());
			foreach (string str in s)
			{
				if (str.StartsWith(Key_UserFilePath))
				{
					this.userFilePath = str.Substring(Key_UserFilePath.Length);
				}
				if (str.StartsWith(Key_UserFileMaxSize))
				{
					this.userFileMaxSize = Convert.ToInt32(str.Substring(Key_UserFileMaxSize.Length));
				}
				if (str.StartsWith(Key_UserFileDeniedExtensions))
				{
					this.userFileDeniedExtensions = str.Substring(Key_UserFileDeniedExtensions.Length);
				}
				if (str.StartsWith(Key_UserFileCanCreateFolder))
				{
					this.userFileCanCreateFolder = Convert.ToBoolean(str.Substring(Key_UserFileCanCreateFolder.Length));
				}
			}
		}

		/// <summary>
		/// 用户文件的虚拟路径映射为物理路径，路径不在 UserFilePath 之内时抛出异常
		/// </summary>
		public string MapPath(HttpServerUtility server, string path)
		{
			// GetFullPath resolves ".." before comparing, and the added separator stops a sibling
			// from matching: root C:\site\files\ accepts itself and C:\site\files\Image\, but not
			// C:\site\files2\.
			string root = Path.GetFullPath(server.MapPath(userFilePath)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(server.MapPath(path));
			if (!(fullPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).StartsWith(root))
			{
				throw new HttpException(403, "路径不在用户文件目录之内。");
			}
			return fullPath;
		}

		public string GetEncodeConfig()
		{
			StringBuilder configString = new StringBuilder();
			// With ~/files/, 2048, .(asp)$ and false this builds
			// UserFilePath=~/files/:UserFileMaxSize=2048:UserFileDeniedExtensions=.(asp)$:UserFileCanCreateFolder=False.
			configString.AppendFormat("{0}{1}:", Key_UserFilePath, userFilePath);
			configString.AppendFormat("{0}{1}:", Key_UserFileMaxSize, userFileMaxSize);
			configString.AppendFormat("{0}{1}:", Key_UserFileDeniedExtensions, userFileDeniedExtensions);
			configString.AppendFormat("{0}{1}", Key_UserFileCanCreateFolder, userFileCanCreateFolder);
			// Encoding.Default is used on both sides, so encoding and decoding must run under the
			// same code page.
			return HttpUtility.UrlEncode(HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.Default.GetBytes(configString.ToString()), typeof(Config).FullName)));
		}
	}
}
