/*
 * Holds the display strings for one file or folder: icon URL, name, readable size, category and
 * last-write time. Files get their size and category from their FileInfo; folders get no size and
 * the category Folder.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace X.FCKeditor.FileManager
{
	internal sealed class FolderFileInfo
	{
		private string icon = string.Empty;

		public string Icon
		{
			get { return icon; }
			set { icon = value; }
		}
		private string name = string.Empty;

		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		private string size = string.Empty;

		public string Size
		{
			get { return size; }
			set { size = value; }
		}
		private string category = string.Empty;

		public string Category
		{
			get { return category; }
			set { category = value; }
		}
		private string modifyTime = string.Empty;

		public string ModifyTime
		{
			get { return modifyTime; }
			set { modifyTime = value; }
		}

		public FolderFileInfo() { }

		const string mediaExt = ".(mp3|avi|rm|wma|wmv)$";
		const string imageExt = ".(jpg|jpeg|png|gif|bmp|psd)$";
		const string flashExt = ".(swf|fla)$";

		public FolderFileInfo(string iconUrl, FileInfo fi)
		{
			icon = iconUrl;
			name = fi.Name;

			// Sizes use integer division in 1024 steps: 1536 bytes shows "1 KB" and 3,500,000
			// bytes shows "3 M".
			if (fi.Length < 1024)
			{
				size = string.Format("{0} Bytes", fi.Length);
			}
			else if (fi.Length < 1024 * 1024)
			{
				size = string.Format("{0} KB", fi.Length / 1024);
			}
			else
			{
				size = string.Format("{0} M", fi.Length / (1024 * 1024));
			}
			// Media is checked before Flash and Image on the lowercased extension, so "a.JPG" is
			// Image; a file matching none of them is File.
			if (Regex.IsMatch(fi.Extension.ToLower(), mediaExt))
			{
				category = "Media";
			}
			else if (Regex.IsMatch(fi.Extension.ToLower(), flashExt))
			{
				category = "Flash";
			}
			else if (Regex.IsMatch(fi.Extension.ToLower(), imageExt))
			{
				category = "Image";
			}
			else
			{
				category = "File";
			}

			// The time uses a 24-hour clock with seconds, year first.
			modifyTime = fi.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
		}

		public FolderFileInfo(string iconUrl, DirectoryInfo di)
		{
			icon = iconUrl;
			name = di.Name;
			size = string.Empty;
			category = "Folder";
			modifyTime = di.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
		}
	}
}
