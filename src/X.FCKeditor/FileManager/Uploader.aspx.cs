/*
 * Saves one posted file and answers with a script that calls window.parent.OnUploadCompleted.
 * Page_Load rebuilds Config from the request token, then chooses and maps the target folder inside
 * UserFilePath. It rejects empty, oversized or denied files, picks a free name and saves. Every
 * outcome inside the try, exceptions included, goes through sendUploadResults, which clears the
 * response, writes the script and completes the request.
 */
using System;
using System.Web;
using System.Web.UI;
using System.IO;

namespace X.FCKeditor.FileManager
{
	public class Uploader : Page
	{
		private enum ErrorNumber
		{
			Success = 0,
			CustomError = 1,
			FileExisted = 201,
			FileInvalid = 202,
			SecurityError = 203
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			string resourceType = Request["Type"];
			Config configManager = new Config(Request["Config"]);
			try
			{
				HttpPostedFile upFile = Request.Files["NewFile"];

				string relativePath;
				// Without saveFolder the Type picks /File/, /Image/, /Flash/ or the root; a given
				// saveFolder is concatenated as is, so it needs the same leading and trailing
				// slash.
				if (Request["saveFolder"] == null || Request["saveFolder"] == string.Empty)
				{
					switch (resourceType)
					{
						case "File":
							relativePath = "/File/";
							break;
						case "Image":
							relativePath = "/Image/";
							break;
						case "Flash":
							relativePath = "/Flash/";
							break;
						default:
							relativePath = "/";
							break;
					}
				}
				else
				{
					relativePath = Request["saveFolder"];
				}

				// Trimming avoids a double slash: ~/files/ and /Image/ give ~/files/Image/.
				string folderPath = configManager.UserFilePath.TrimEnd("/".ToCharArray()) + relativePath;
				// MapPath throws a 403 for folders outside UserFilePath, and the catch below
				// reports it.
				string savePath = configManager.MapPath(Server, folderPath);
				string deniedExtensions = configManager.UserFileDeniedExtensions;
				int maxSize = configManager.UserFileMaxSize;

				if (upFile == null || upFile.ContentLength == 0)
				{
					sendUploadResults(ErrorNumber.FileInvalid, "上传的文件不能为空。");
					return;
				}

				// The limit is in KB: with 2048, 2,097,152 bytes pass and one more byte fails.
				if (upFile.ContentLength > maxSize * 1024)
				{
					sendUploadResults(ErrorNumber.CustomError, string.Concat("上传的文件不能超过 ", maxSize, " KB。"));
					return;
				}

				if (System.Text.RegularExpressions.Regex.IsMatch(new FileInfo(upFile.FileName).Extension.ToLower(), deniedExtensions))
				{
					sendUploadResults(ErrorNumber.CustomError, "不允许上传该类型的文件。");
					return;
				}

				string fileName = Path.GetFileName(upFile.FileName);
				string filePath;
				string fileUrl = string.Empty;
				int suffix = 0;
				ErrorNumber state = ErrorNumber.Success;
				string message = string.Empty;

				// Appends (1), (2), ... before the extension until the name is free, so a.png
				// becomes a(1).png, and reports FileExisted with the new name.
				while (true)
				{
					filePath = Path.Combine(savePath, fileName);
					if (!File.Exists(filePath)) break;

					suffix++;
					fileName = string.Format("{0}({1}){2}", Path.GetFileNameWithoutExtension(upFile.FileName), suffix, Path.GetExtension(upFile.FileName));
					state = ErrorNumber.FileExisted;
					message = string.Format("文件重名。上传的文件被重命名为 “{0}” 。", fileName);
				}

				upFile.SaveAs(filePath);
				fileUrl = ResolveClientUrl(ResolveUrl(folderPath + fileName));

				sendUploadResults(state, fileUrl, fileName, message);
			}
			catch (Exception ex)
			{
				sendUploadResults(ErrorNumber.CustomError, ex.Message);
			}
		}

		private void sendUploadResults(ErrorNumber errorNumber, string errorMessage)
		{
			sendUploadResults(errorNumber, string.Empty, string.Empty, errorMessage);
		}

		private void sendUploadResults(ErrorNumber errorNumber, string fileUrl, string fileName, string errorMessage)
		{
			Response.Clear();
			Response.Write("<script type='text/javascript' language='javascript'>");
			// Single quotes are backslash-escaped so the values stay inside the JavaScript string
			// literals.
			Response.Write(string.Format("window.parent.OnUploadCompleted({0},'{1}','{2}','{3}');",
				(int)errorNumber, fileUrl.Replace("'", "\\'"), fileName.Replace("'", "\\'"), errorMessage.Replace("'", "\\'")));
			Response.Write("</script>");
			Response.Flush();
			Context.ApplicationInstance.CompleteRequest();
		}
	}
}
