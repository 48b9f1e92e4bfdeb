/*
 * Starts the web site as a child process once for the whole "site" collection, waits until
 * Default.aspx answers, and shares an HttpClient with helpers for GET, POST and reading form
 * fields. Through SiteCollection, xUnit creates one Site before the first test of the collection
 * and disposes it after the last. Disposing sends SIGTERM to the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace X.FCKeditor.Tests
{
	/// <summary>
	/// The site as the README's start command serves it, on its own port; stopped by a signal at the end.
	/// </summary>
	public sealed class Site : IDisposable
	{
		public const string Gecko = "Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0";
		public const string Chromium = "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Safari/537.36";
		public const string Url = "http://127.0.0.1:8091/";

		public readonly string Root;
		public readonly HttpClient Client = new HttpClient();
		readonly Process server;

		public Site()
		{
			Root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(Root, "start.sh"))) Root = Path.GetDirectoryName(Root.TrimEnd('/'));
			server = Process.Start(new ProcessStartInfo("bash", "start.sh 8091") { WorkingDirectory = Root, UseShellExecute = false });
			// Gecko by default, so pages render the full editor rather than the textarea.
			Client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", Gecko);
			// 240 tries 500 ms apart allow about two minutes; refused connections surface from
			// .Result as AggregateException and are retried.
			for (int i = 0; i < 240; i++)
			{
				try
				{
					if (Client.GetAsync(Url + "Default.aspx").Result.IsSuccessStatusCode) return;
				}
				catch (AggregateException) { }
				Thread.Sleep(500);
			}
			// Stops the started process before failing so it is not left running.
			Dispose();
			throw new TimeoutException("the site did not start");
		}

		public string UserFiles
		{
			get { return Path.Combine(Root, "src/FCKeditorLite/FCK_UserFiles"); }
		}

		/// <summary>The Config of the Image browser URL in the config file that Default.aspx writes.</summary>
		public string Config()
		{
			string page = Get("Default.aspx");
			string script = Get(Regex.Match(page, "CustomConfigurationsPath=/([^\"]+)").Groups[1].Value);
			// Groups[1] is empty when nothing matches, giving an empty Config.
			return Regex.Match(script, "ImageBrowserURL='[^']*Config=([^']*)'").Groups[1].Value;
		}

		public string Get(string path)
		{
			return Client.GetStringAsync(Url + path).Result;
		}

		public string Post(string path, HttpContent content)
		{
			HttpResponseMessage response = Client.PostAsync(Url + path, content).Result;
			// The response body becomes the failure message, so server errors show in the test
			// output.
			Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
			return response.Content.ReadAsStringAsync().Result;
		}

		public static string Field(string page, string id)
		{
			// Takes the value attribute of the element with that id and HTML-decodes it; returns
			// an empty string when absent.
			return System.Web.HttpUtility.HtmlDecode(Regex.Match(page, "id=\"" + id + "\"[^>]*? value=\"([^\"]*)\"").Groups[1].Value);
		}

		public void Dispose()
		{
			Process.Start("kill", "-TERM " + server.Id).WaitForExit();
			// Waits at most 30 seconds for the server to exit after the signal.
			server.WaitForExit(30000);
		}
	}

	[CollectionDefinition("site")]
	public sealed class SiteCollection : ICollectionFixture<Site> { }
}
