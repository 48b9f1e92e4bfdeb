/*
 * Tests the file manager pages of the running site: folder tree, folder listing, folder creation
 * and uploads. Each test object gets a fresh random name, so entries made in the shared
 * FCK_UserFiles directory do not collide across tests or runs. Each test object also reads the
 * Config token from the generated configuration script, and every page request carries it. Names
 * with an apostrophe check how paths are escaped inside JavaScript calls that sit in HTML
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace X.FCKeditor.Tests
{
	[Collection("site")]
	public sealed class FileManagerTests
	{
		const string Pages = "FCKeditor/FileManager/";
		readonly Site site;
		readonly string config;
		/// <summary>
		/// The "N" format gives 32 hex digits with no dashes or braces, usable as a folder or file
		/// name and in URLs.
		/// </summary>
		readonly string name = Guid.NewGuid().ToString("N");

		public FileManagerTests(Site site)
		{
			this.site = site;
			// xUnit makes a new instance per test, so Config is read again for every test.
			config = site.Config();
		}

		[Fact]
		public void TreeShowsNestedFolders()
		{
			Directory.CreateDirectory(Path.Combine(site.UserFiles, "Image", name, "it's"));
			string tree = site.Get(Pages + "FolderExplorer.aspx?Type=Image&Config=" + config);
			Assert.Contains(string.Format("showFolder(&#39;~/FCK_UserFiles/Image/{0}/it\\u0027s/&#39;,&#39;/Image/{0}/it\\u0027s/&#39;);", name), tree);
		}

		[Fact]
		public void ListingShowsParentFoldersAndFilesWithIcons()
		{
			string folder = Path.Combine(site.UserFiles, "Image", name);
			Directory.CreateDirectory(Path.Combine(folder, "it's"));
			// 1500 bytes is expected to list as 1 KB, while the 5-byte notes.txt stays in Bytes.
			File.WriteAllBytes(Path.Combine(folder, "it's.png"), new byte[1500]);
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "notes");

			string listing = site.Get(Pages + "FolderLister.aspx?Type=Image&Config=" + config + "&folder=~/FCK_UserFiles/Image/" + name + "/");
			// The parent link of /Image/<name>/ points back to /Image/, shown as the ".." row.
			Assert.Contains("onclick=\"showFolder(&#39;~/FCK_UserFiles/Image/&#39;,&#39;/Image/&#39;);\">", listing);
			Assert.Contains("<td>..</td>", listing);
			Assert.Contains(string.Format("showFolder(&#39;~/FCK_UserFiles/Image/{0}/it\\u0027s/&#39;,&#39;/Image/{0}/it\\u0027s/&#39;);", name), listing);
			Assert.Contains(string.Format("previewImage(event,&#39;/FCK_UserFiles/Image/{0}/it\\u0027s.png&#39;,true);", name), listing);
			Assert.Contains("<td>it&#39;s.png</td><td align=\"right\">1 KB</td><td>Image</td>", listing);
			Assert.Contains(string.Format("selectFile(&#39;/FCK_UserFiles/Image/{0}/notes.txt&#39;);", name), listing);
			Assert.Contains("<td>notes.txt</td><td align=\"right\">5 Bytes</td><td>File</td>", listing);

			// The icon is served through WebResource.axd; the &amp; in the HTML attribute must be
			// decoded before the URL is requested.
			string icon = Regex.Match(listing, "<img src=\"/(WebResource.axd[^\"]+)\"").Groups[1].Value;
			HttpResponseMessage response = site.Client.GetAsync(Site.Url + icon.Replace("&amp;", "&")).Result;
			Assert.Equal(200, (int)response.StatusCode);
			Assert.Equal("image/gif", response.Content.Headers.ContentType.MediaType);
		}

		[Fact]
		public void CreatesFoldersWhereTheConfigAllows()
		{
			string url = Pages + "CurrentFolder.aspx?Type=Image&Config=" + config;
			string page = site.Get(url);
			Assert.Contains("<span id=\"LabelCurrentFolder\">/Image/</span>", page);
			Dictionary<string, string> form = new Dictionary<string, string>();
			form["__VIEWSTATE"] = Site.Field(page, "__VIEWSTATE");
			// Event validation must be echoed back or the button post is rejected.
			form["__EVENTVALIDATION"] = Site.Field(page, "__EVENTVALIDATION");
			form["HiddenFieldCurrentFolder"] = "/Image/";
			form["TextBoxCreateFolder"] = name;
			form["ButtonCreateFolder"] = "Create folder";

			Assert.Contains("OnCreateFolderCompleted(true,", site.Post(url, new FormUrlEncodedContent(form)));
			Assert.True(Directory.Exists(Path.Combine(site.UserFiles, "Image", name)));
			// Creating the same folder a second time reports false with a message instead of
			// succeeding.
			Assert.Contains("OnCreateFolderCompleted(false,'目录已经存在。');", site.Post(url, new FormUrlEncodedContent(form)));

			// Builds a Config value by hand: a plain settings string, UTF-8 encoded and then
			// passed through UrlTokenEncode.
			string denied = System.Web.HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(
				"UserFilePath=~/FCK_UserFiles/:UserFileMaxSize=200:UserFileDeniedExtensions=.(asp|aspx|asmx)$:UserFileCanCreateFolder=False"));
			// settings that the control did not write are refused
			Assert.Equal(500, (int)site.Client.GetAsync(Site.Url + Pages + "CurrentFolder.aspx?Type=Image&Config=" + Uri.EscapeDataString(denied)).Result.StatusCode);
		}

		[Fact]
		public void UploadsIntoTheTypeOrSaveFolderAndRefusesBadFiles()
		{
			string file = name + ".txt";
			// The first upload of a new name returns code 0, the public URL and the file name.
			Assert.Contains(string.Format("OnUploadCompleted(0,'/FCK_UserFiles/File/{0}','{0}','');", file), upload("File", file, 10, null));
			Assert.True(File.Exists(Path.Combine(site.UserFiles, "File", file)));
			// A second upload of the same name returns 201 and stores the file as name(1).txt.
			Assert.Contains(string.Format("OnUploadCompleted(201,'/FCK_UserFiles/File/{0}(1).txt','{0}(1).txt',", name), upload("File", file, 10, null));
			Assert.True(File.Exists(Path.Combine(site.UserFiles, "File", name + "(1).txt")));

			Directory.CreateDirectory(Path.Combine(site.UserFiles, "Image", name));
			// saveFolder overrides the type's root folder, placing the file in the existing
			// subfolder.
			Assert.Contains(string.Format("OnUploadCompleted(0,'/FCK_UserFiles/Image/{0}/a.gif','a.gif','');", name), upload("Image", "a.gif", 10, "/Image/" + name + "/"));

			Assert.Contains("OnUploadCompleted(202,'','','上传的文件不能为空。');", upload("File", "empty.txt", 0, null));
			// 200 * 1024 + 1 = 204801 bytes, one byte over the 200 KB limit.
			Assert.Contains("OnUploadCompleted(1,'','','上传的文件不能超过 200 KB。');", upload("File", "big.txt", 200 * 1024 + 1, null));
			Assert.Contains("OnUploadCompleted(1,'','','不允许上传该类型的文件。');", upload("File", "page.aspx", 10, null));
			// Files with no listed extension such as web.config are refused as well as .aspx
			// pages.
			Assert.Contains("OnUploadCompleted(1,'','','不允许上传该类型的文件。');", upload("File", "web.config", 10, null));
		}

		/// <summary>
		/// Posts a multipart form with a zero-filled NewFile of the given size and name, and adds
		/// saveFolder only when one is given.
		/// </summary>
		string upload(string type, string fileName, int size, string saveFolder)
		{
			MultipartFormDataContent content = new MultipartFormDataContent();
			content.Add(new ByteArrayContent(new byte[size]), "NewFile", fileName);
			if (saveFolder != null) content.Add(new StringContent(saveFolder), "saveFolder");
			return site.Post(Pages + "Uploader.aspx?Type=" + type + "&Config=" + config, content);
		}
	}
}
