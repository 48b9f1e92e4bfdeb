/*
 * Exercises Default.aspx of the shared running site over HTTP. The first test checks several
 * rendered parts. These are the hidden value field, the editor iframe, the alternate source page
 * for fcksource=true, and the configuration script named in the config field. It also checks that
 * a non-Gecko agent gets a plain textarea. The second test posts the form twice, carrying the view
 * state forward. A plain post changes the value without raising save, while a post whose event
 * target is the editor fills LabelSaved.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace X.FCKeditor.Tests
{
	[Collection("site")]
	public sealed class EditorTests
	{
		readonly Site site;

		public EditorTests(Site site)
		{
			this.site = site;
		}

		[Fact]
		public void RendersTheEditorForGeckoAndATextareaForOtherBrowsers()
		{
			string page = site.Get("Default.aspx");
			Assert.Contains("<input type=\"hidden\" id=\"FCKeditor1\" name=\"FCKeditor1\" value=\"&lt;p&gt;Hello from &lt;b&gt;X.FCKeditor&lt;/b&gt;&lt;/p&gt;\" />", page);
			Assert.Contains("<iframe id=\"FCKeditor1___Frame\" src=\"FCKeditor/editor/fckeditor.html?InstanceName=FCKeditor1&amp;Toolbar=Basic\"", page);
			Assert.Contains("src=\"FCKeditor/editor/fckeditor.original.html?InstanceName=FCKeditor1", site.Get("Default.aspx?fcksource=true"));

			// The path is captured without its leading slash because Get prefixes Site.Url, which
			// already ends in a slash.
			string script = site.Get(Regex.Match(page, "id=\"FCKeditor1___Config\" value=\"CustomConfigurationsPath=/([^\"]+)\"").Groups[1].Value);
			Assert.Contains("FCKSaveCommand.prototype.Execute=function(){window.parent.__doPostBack('FCKeditor1','');};", script);
			foreach (string kind in new[] { "Link", "Image", "Flash" })
			{
				// Link browsing and uploading use the File type; Image and Flash use their own
				// names.
				string type = kind == "Link" ? "File" : kind;
				Assert.Matches(string.Format(@"FCKConfig\.{0}BrowserURL='/FCKeditor/FileManager/Browser\.html\?Type={1}&Config=[\w-]+';", kind, type), script);
				Assert.Matches(string.Format(@"FCKConfig\.{0}UploadURL='/FCKeditor/FileManager/Uploader\.aspx\?Type={1}&Config=[\w-]+';", kind, type), script);
			}

			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Site.Url + "Default.aspx");
			// The Chromium agent is sent on this request so the server sees a non-Gecko browser,
			// unlike the client default.
			request.Headers.TryAddWithoutValidation("User-Agent", Site.Chromium);
			string other = site.Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
			Assert.Contains("<textarea name=\"FCKeditor1\"", other);
			Assert.DoesNotContain("<iframe", other);
		}

		[Fact]
		public void PostBackChangesValueAndSaveRaisesSaveClick()
		{
			string page = site.Get("Default.aspx");
			Dictionary<string, string> form = new Dictionary<string, string>();
			form["__VIEWSTATE"] = Site.Field(page, "__VIEWSTATE");
			form["FCKeditor1"] = "<p>Edited <i>text</i></p>";

			string edited = site.Post("Default.aspx", new FormUrlEncodedContent(form));
			Assert.Equal("<p>Edited <i>text</i></p>", Site.Field(edited, "FCKeditor1"));
			// With no __EVENTTARGET the post only updates the value, so the label stays empty.
			Assert.Contains("<span id=\"LabelSaved\"></span>", edited);

			form["__VIEWSTATE"] = Site.Field(edited, "__VIEWSTATE");
			// Naming the editor as event target matches what the save command's
			// __doPostBack('FCKeditor1','') sends.
			form["__EVENTTARGET"] = "FCKeditor1";
			form["FCKeditor1"] = "<p>Saved <b>text</b></p>";
			string saved = site.Post("Default.aspx", new FormUrlEncodedContent(form));
			Assert.Contains("<span id=\"LabelSaved\"><p>Saved <b>text</b></p></span>", saved);
			Assert.Contains("window.__doPostBack", saved);
		}
	}
}
