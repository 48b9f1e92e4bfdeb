/*
 * Renders a rich-text editor as an ASP.NET server control whose settings all live in ViewState.
 * Render writes a hidden input holding the HTML-encoded Value and creates a per-page script file
 * with the client configuration. It then emits an iframe pointing at the editor page under
 * BasePath, or writes a plain textarea when the browser check fails. On postback LoadPostData
 * copies the posted field into Value, and the postback from the generated save command fires
 * SaveClick.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Security.Permissions;
using System.Drawing;
using System.Drawing.Design;
using X.FCKeditor.FileManager;

namespace X.FCKeditor
{
	#region FCKeditor
	[ToolboxData("<{0}:FCKeditor runat=server></{0}:FCKeditor>"),
	ToolboxBitmap(typeof(FCKeditor), "FCKeditor.FCKeditor.ico"),
	DefaultEvent("SaveClick"),
	DefaultProperty("Value"),
	Designer(typeof(FCKeditorDesigner)),
	AspNetHostingPermission(SecurityAction.Demand, Level = AspNetHostingPermissionLevel.Minimal),
	AspNetHostingPermission(SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal),
	PersistChildren(false), ParseChildren(true, "Value")]
	public sealed class FCKeditor : Control, IPostBackDataHandler, IPostBackEventHandler, INamingContainer
	{
		#region Public Properties
		/// <summary>
		/// 编辑框的内容
		/// </summary>
		[Category("Appearance"), Bindable(true), Localizable(true), DefaultValue("")]
		public string Value
		{
			get
			{
				// A missing entry reads as empty, so Value never returns null.
				string s = (string)ViewState["Value"];
				return s == null ? String.Empty : s;
			}
			set { ViewState["Value"] = value; }
		}

		/// <summary>
		/// 编辑框的高度
		/// </summary>
		[Category("Appearance"), Bindable(true), Localizable(true), DefaultValue(typeof(Unit), "350px")]
		public Unit Height
		{
			get
			{
				object o = ViewState["Height"];
				return (o == null ? Unit.Pixel(350) : (Unit)o);
			}
			set { ViewState["Height"] = value; }
		}

		/// <summary>
		/// 编辑框的宽度
		/// </summary>
		[Category("Appearance"), Bindable(true), Localizable(true), DefaultValue(typeof(Unit), "100%")]
		public Unit Width
		{
			get
			{
				object o = ViewState["Width"];
				return (o == null ? Unit.Percentage(100) : (Unit)o);
			}
			set { ViewState["Width"] = value; }
		}

		/// <summary>
		/// 用户文件保存路径，以 / 结尾
		/// </summary>
		[Category("FileManager"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_UserFilePath)]
		public string UserFilePath
		{
			get
			{
				string s = (string)ViewState["UserFilePath"];
				// Null or empty falls back to the default; anything else gets a trailing slash, so
				// "~/files" reads as "~/files/" and folder names can be appended directly.
				if (s != null && s != string.Empty)
				{
					if (!s.EndsWith("/")) return s + "/";
					return s;
				}
				return Constants.DEFAULT_UserFilePath;
			}
			set { ViewState["UserFilePath"] = value; }
		}

		/// <summary>
		/// 文件上传页面 URL，用于上传文件
		/// </summary>
		[Category("FileManager"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_UserFileUploaderUrl)]
		public string UploaderUrl
		{
			get
			{
				string s = (string)ViewState["UploaderUrl"];
				if (s != null && s != string.Empty)
					return s;
				return Constants.DEFAULT_UserFileUploaderUrl;
			}
			set { ViewState["UploaderUrl"] = value; }
		}

		/// <summary>
		/// 文件浏览页面 URL ，用于浏览文件
		/// </summary>
		[Category("FileManager"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_UserFileBrowserUrl)]
		public string BrowserUrl
		{
			get
			{
				string s = (string)ViewState["BrowserUrl"];
				if (s != null && s != string.Empty)
					return s;
				return Constants.DEFAULT_UserFileBrowserUrl;
			}
			set { ViewState["BrowserUrl"] = value; }
		}

		/// <summary>
		/// 文件类型的过滤，	以小写的形式输入正则表达式	
		/// 禁止上传的文件。例如： ".(asp|php|php3)$"
		/// </summary>
		[Category("FileManager"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_UserFileDeniedExtensions)]
		public string UserFileDeniedExtensions
		{
			get
			{
				// The pattern is lowercased on the way in and out, and Uploader lowercases the
				// file extension too, so the regex sees lower case on both sides.
				string s = (string)ViewState["UserFileDeniedExtensions"];
				return (s == null ? Constants.DEFAULT_UserFileDeniedExtensions : s.ToLower());
			}
			// The value must not be null, since ToLower is called on it before storing.
			set { ViewState["UserFileDeniedExtensions"] = value.ToLower(); }
		}

		/// <summary>
		/// 文件上传最大值(单位是KB)
		/// </summary>
		[Category("FileManager"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_UserFileMaxSize)]
		public int UserFileMaxSize
		{
			get
			{
				object o = ViewState["UserFileMaxSize"];
				// A stored 0 falls back to the default like a missing entry; the unit is KB, so
				// 2048 lets Uploader accept up to 2,097,152 bytes.
				return (o == null || Convert.ToInt32(o) == 0 ? Constants.DEFAULT_UserFileMaxSize : Convert.ToInt32(o));
			}
			set { ViewState["UserFileMaxSize"] = value; }
		}

		/// <summary>
		/// 操作文件时，是否允许建立新目录
		/// </summary>
		[Category("FileManager"), Bindable(true), Localizable(true), DefaultValue(false)]
		public bool UserFileCanCreateFolder
		{
			get
			{
				object o = ViewState["UserFileCanCreateFolder"];
				return (o != null && (bool)o);
			}
			set { ViewState["UserFileCanCreateFolder"] = value; }
		}

		/// <summary>
		/// FCKeditor路径，以 / 结尾
		/// </summary>
		[Category("Configuration"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_BasePath)]
		public string BasePath
		{
			get
			{
				string s = (string)ViewState["BasePath"];
				// Only null falls back to the default here; an empty string becomes "/" through
				// the trailing-slash rule.
				if (s != null)
				{
					if (!s.EndsWith("/")) return s + "/";
					return s;
				}
				return Constants.DEFAULT_BasePath;
			}
			set { ViewState["BasePath"] = value; }
		}

		/// <summary>
		/// 选择使用哪种工具条设定
		/// </summary>
		[Category("Configuration"), Bindable(true), Localizable(true), DefaultValue(Constants.DEFAULT_ToolbarSet)]
		public string ToolbarSet
		{
			get
			{
				string s = (string)ViewState["ToolbarSet"];
				return s == null || s == string.Empty ? Constants.DEFAULT_ToolbarSet : s;
			}
			set { ViewState["ToolbarSet"] = value; }
		}

		/// <summary>
		/// 自定义配置
		/// </summary>
		[Category("Configuration"), Bindable(true), Localizable(true), DefaultValue(""), Editor(typeof(CustomConfigurationEditor), typeof(UITypeEditor))]
		public string CustomConfiguration
		{
			get
			{
				// The text is appended verbatim after the generated URL settings in the script
				// file, so assignments in it replace those.
				string s = (string)ViewState["CustomConfiguration"];
				if (s != null)
					return s;
				return string.Empty;
			}
			set { ViewState["CustomConfiguration"] = value; }
		}

		/// <summary>
		/// 是否覆盖自定义配置文件
		/// </summary>
		[Category("Configuration"), Bindable(true), Localizable(true), DefaultValue(false)]
		public bool OverWriteCustomConfigurationFile
		{
			get
			{
				object o = ViewState["OverWriteCustomConfigurationFile"];
				return (o != null && (bool)o);
			}
			set { ViewState["OverWriteCustomConfigurationFile"] = value; }
		}
		#endregion

		#region 生成自定义配置文件
		/// <summary>
		/// 生成自定义配置文件
		/// </summary>
		/// <returns>自定义配置文件的URL路径</returns>
		private string getCustomConfigurationsPath()
		{
			// 获取当前页面 URL 并得到自定义配置文件的 URL 和物理路径。
			string currentPageUrl = HttpContext.Current.Request.Path;
			// The script sits beside the page, named from the request path and ClientID:
			// /admin/edit.aspx with ClientID Body1 gives /admin/edit.aspx.Body1.js, one file per
			// editor instance.
			string filePath = currentPageUrl + "." + this.ClientID + ".js";
			string configFilePhysicalPath = HttpContext.Current.Server.MapPath(filePath);
			//每次都注册 __doPostBack，配置文件中的保存命令要调用它
			string postBackEventReference = Page.ClientScript.GetPostBackEventReference(this, string.Empty);
			//判断自定义配置文件是否已存在，如否则生成该文件。
			if (!File.Exists(configFilePhysicalPath) || OverWriteCustomConfigurationFile)
			{
				// An existing file is kept unless OverWriteCustomConfigurationFile is set, so
				// later changes to properties or SaveClick handlers reach the browser only once
				// the file is rewritten.
				try
				{
					FileStream fs = new FileStream(configFilePhysicalPath, FileMode.Create);
					StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
					TextWriter tw = TextWriter.Synchronized(sw);

					// The save command posts back only if a SaveClick handler is attached when the
					// file is written; window.parent reaches the page hosting the editor iframe.
					if (saveClick != null)
					{
						tw.WriteLine("FCKSaveCommand.prototype.Execute=function(){window.parent." + postBackEventReference + ";};");
					}
					else
					{
						tw.WriteLine("FCKSaveCommand.prototype.Execute=function(){alert('The SaveEvent is not configured! ');};");
					}
					// All four file-manager settings become one protected token shared by the six
					// URLs below; pages that read the Config query value rebuild a Config from it.
					X.FCKeditor.FileManager.Config fileManagerConfiguration = new X.FCKeditor.FileManager.Config(
						this.UserFilePath, this.UserFileMaxSize, this.UserFileDeniedExtensions, UserFileCanCreateFolder);
					string encodeConfig = fileManagerConfiguration.GetEncodeConfig();
					// ResolveUrl expands an app-relative "~/" URL; Uploader switches on the Type
					// value to pick a default subfolder.
					tw.WriteLine(string.Format("FCKConfig.LinkBrowserURL='{0}?Type=File&Config={1}';", ResolveUrl(this.BrowserUrl), encodeConfig));
					tw.WriteLine(string.Format("FCKConfig.LinkUploadURL='{0}?Type=File&Config={1}';", ResolveUrl(this.UploaderUrl), encodeConfig));
					tw.WriteLine(string.Format("FCKConfig.ImageBrowserURL='{0}?Type=Image&Config={1}';", ResolveUrl(this.BrowserUrl), encodeConfig));
					tw.WriteLine(string.Format("FCKConfig.ImageUploadURL='{0}?Type=Image&Config={1}';", ResolveUrl(this.UploaderUrl), encodeConfig));
					tw.WriteLine(string.Format("FCKConfig.FlashBrowserURL='{0}?Type=Flash&Config={1}';", ResolveUrl(this.BrowserUrl), encodeConfig));
					tw.WriteLine(string.Format("FCKConfig.FlashUploadURL='{0}?Type=Flash&Config={1}';", ResolveUrl(this.UploaderUrl), encodeConfig));
					tw.WriteLine(CustomConfiguration);

					tw.Flush();
					tw.Close();
					sw.Close();
					fs.Close();
				}
				catch { }
			}
			// The URL is returned even when writing failed, because the catch discards the
			// exception, so any file already on disk stays in use.
			return filePath;
		}
		#endregion

		#region HTML render
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div>");

			// For a supported browser the hidden input is named by UniqueID, the key LoadPostData
			// reads, and its id is ClientID, the InstanceName passed in the iframe URL;
			// HTML-encoding keeps quotes and angle brackets inside the attribute.
			if (checkBrowserCompatibility())
			{
				//输出 HiddenField，用于保存编辑器中的值
				writer.Write(string.Format("<input type=\"hidden\" id=\"{0}\" name=\"{1}\" value=\"{2}\" />", ClientID, this.UniqueID, HttpUtility.HtmlEncode(Value)));

				//输出 HiddenField,用于保存自定义配置文件的路径
				string hiddenFieldStr = string.Format("CustomConfigurationsPath={0}",
					getCustomConfigurationsPath());
				// Because getCustomConfigurationsPath runs here, the script file is created or
				// refreshed during rendering, and its URL goes into this field.
				writer.Write(string.Format("<input type=\"hidden\" id=\"{0}___Config\" value=\"{1}\" />", ClientID, hiddenFieldStr));

				//生成段落标记
				StringBuilder sb = new StringBuilder();
				sb.Append(ResolveClientUrl(BasePath));
				sb.Append("editor/");
				// fcksource=true in the hosting page's query string selects
				// fckeditor.original.html instead.
				sb.Append(Page.Request.QueryString["fcksource"] == "true" ? "fckeditor.original.html" : "fckeditor.html");
				sb.AppendFormat("?InstanceName={0}", ClientID);
				// &amp; is needed because the URL goes into an HTML attribute.
				sb.AppendFormat("&amp;Toolbar={0}", ToolbarSet);
				writer.Write("<iframe id=\"{0}___Frame\" src=\"{1}\" width=\"{2}\" height=\"{3}\" frameborder=\"no\" scrolling=\"no\"></iframe>"
					, ClientID, sb.ToString(), Width, Height);
			}
			else
			{
				// The textarea also posts under UniqueID, so LoadPostData handles both branches
				// alike.
				writer.Write("<textarea name=\"{0}\" rows=\"4\" cols=\"40\" style=\"width: {1}; height: {2}\" wrap=\"virtual\">{3}</textarea>"
					, UniqueID, Width, Height, HttpUtility.HtmlEncode(Value));
			}

			writer.Write("</div>");
		}

		/// <summary>
		/// 检查浏览器支持
		/// </summary>
		/// <returns>是否支持该浏览器</returns>
		private static bool checkBrowserCompatibility()
		{
			System.Web.HttpBrowserCapabilities browser = System.Web.HttpContext.Current.Request.Browser;

			if (browser.Browser == "IE")
			{
				// IE from 5.5 on Win32 passes: 6.0 by its major version, 5.5 by major 5 and minor
				// 0.5; 5.0 falls through to the Gecko test.
				if (browser.MajorVersion >= 6 || (browser.MajorVersion == 5 && browser.MinorVersion >= 0.5))
				{
					if (browser.Win32) return true;
				}
			}

			// Gecko derived browsers
			System.Text.RegularExpressions.Match geckoMatch = System.Text.RegularExpressions.Regex.Match(System.Web.HttpContext.Current.Request.UserAgent, @"(?<=Gecko/)\d{8}");

			// The eight digits after "Gecko/" are parsed as a number: 20030210 or more passes,
			// anything lower fails, and a user agent without such digits fails.
			return (geckoMatch.Success && !(int.Parse(geckoMatch.Value, System.Globalization.CultureInfo.InvariantCulture) < 20030210));
		}
		#endregion

		#region Post Back Interface
		#region Post Back Data Handling
		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			// Any difference replaces Value and returns true; a missing key gives null, which
			// differs, so Value is reset and then reads as empty.
			string content = Value;
			string postContent = postCollection[postDataKey];
			if ((content == null || !content.Equals(postContent)))
			{
				Value = postContent;
				return true;
			}
			return false;
		}

		void IPostBackDataHandler.RaisePostDataChangedEvent() {}
		#endregion

		#region Post Back Event Handling
		/// <summary>
		/// getCustomConfigurationsPath checks this for null to choose which save command to write.
		/// </summary>
		event EventHandler saveClick;

		/// <summary>
		/// 保存按钮点击事件
		/// </summary>
		[Category("FCKeditor")]
		public event EventHandler SaveClick
		{
			add { saveClick += value; }
			remove { saveClick -= value; }
		}

		private void OnSaveClick(EventArgs e)
		{
			if (saveClick != null) saveClick(this, e);
		}

		/// <summary>
		/// Reached by the save command's postback; the argument, empty in the generated reference,
		/// is ignored.
		/// </summary>
		void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
		{
			OnSaveClick(EventArgs.Empty);
		}
		#endregion
		#endregion
	}
	#endregion
}
