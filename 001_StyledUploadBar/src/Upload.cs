using System;
using System.IO;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using LIT.UploadBar;

namespace StyledUploadBar
{
	/// <summary>
	/// Summary description for Upload.
	/// </summary>
	public class Upload : System.Web.UI.Page
	{
		#region Controls declaration

		protected System.Web.UI.WebControls.TextBox txtResults;
		protected System.Web.UI.HtmlControls.HtmlInputFile file1;
		protected System.Web.UI.HtmlControls.HtmlInputFile file2;
		protected System.Web.UI.HtmlControls.HtmlInputFile file3;
		protected System.Web.UI.HtmlControls.HtmlInputFile file4;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnUpload;

		#endregion

		#region Event handlers

		/// <summary>
		/// Runs on every request, including the postback, so each rendering of the page gets a
		/// fresh upload ID.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			RegisterUploadScript();
		}

		#endregion
	
		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.btnUpload.ServerClick += new System.EventHandler(this.btnUpload_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnUpload_ServerClick(object sender, System.EventArgs e)
		{
			// Display uploaded files names sizes
			txtResults.Visible = true;
			txtResults.Text = "Files uploaded:" + 
				"\r\nfile field 1 - *" + file1.PostedFile.FileName + "*" + 
				"\r\nfile field 2 - *" + file2.PostedFile.FileName + "*" + 
				"\r\nfile field 3 - *" + file3.PostedFile.FileName + "*" + 
				"\r\nfile field 4 - *" + file4.PostedFile.FileName + "*" + 
				"\r\n";

			// Save files into the [Windows\Temp]\LITUploadExample directory
			string dirName = System.IO.Path.Combine(
				// [Users\whatever\AppData\Local\Temp\
				System.IO.Path.GetTempPath(), 
				"LITUploadExample");

			// Does nothing if the folder already exists, so later uploads reuse it.
			System.IO.Directory.CreateDirectory(dirName);
			// GetFileName keeps only the last path segment, so a full client path such as
			// C:\docs\a.txt becomes a.txt.
			string savePath1 = System.IO.Path.Combine(dirName, System.IO.Path.GetFileName(file1.PostedFile.FileName));
			string savePath2 = System.IO.Path.Combine(dirName, System.IO.Path.GetFileName(file2.PostedFile.FileName));
			string savePath3 = System.IO.Path.Combine(dirName, System.IO.Path.GetFileName(file3.PostedFile.FileName));
			string savePath4 = System.IO.Path.Combine(dirName, System.IO.Path.GetFileName(file4.PostedFile.FileName));

            // A file of the same name from an earlier upload is removed before saving.
            if(File.Exists(savePath1))
                File.Delete(savePath1);

			if(File.Exists(savePath2))
                File.Delete(savePath2);

			if(File.Exists(savePath3))
                File.Delete(savePath3);

			if(File.Exists(savePath4))
                File.Delete(savePath4);

			// A failure stops the remaining saves; files saved before it stay on disk, and the
			// message goes to the results box instead of failing the page.
			try
			{
				// An unused file field posts an empty file name and is skipped.
				if(file1.PostedFile.FileName != "")
					file1.PostedFile.SaveAs(savePath1);

				if(file2.PostedFile.FileName != "")
					file2.PostedFile.SaveAs(savePath2);

				if(file3.PostedFile.FileName != "")
					file3.PostedFile.SaveAs(savePath3);

				if(file4.PostedFile.FileName != "")
					file4.PostedFile.SaveAs(savePath4);

				// Reported only when a field held a file.
				if(file1.PostedFile.FileName + file2.PostedFile.FileName + file3.PostedFile.FileName + file4.PostedFile.FileName != "")
					txtResults.Text += "\r\nSaved file(s) into the " + dirName + " directory";
			}
			catch(Exception ex)
			{
				txtResults.Text += "\r\nFiles could not be saved. Exception: " + ex.Message;
			}
		}

		/// <summary>
		/// Registers a client script to be run when the form is submitted.
		/// The script opens the progress bar popup window, sets current
		/// form action attribute to point to the current page with the ID
		/// of the progress bar window in the URL and submits the form.
		/// </summary>
		private void RegisterUploadScript()
		{
			// Generate unique uplaod ID
			string uniqueID = HttpUtility.UrlEncode(Guid.NewGuid().ToString());

			string startUploadScript = "";
			startUploadScript += "<script type=\"text/javascript\"><!--\r\n";
			startUploadScript += "function StartUpload()\r\n";
			startUploadScript += "{\r\n";
			// The same ID goes into the popup URL and the form's post URL; the popup polls status
			// by it, so both must match, e.g. UploadProgressBar.aspx?UploadID=x and
			// default.aspx?UploadID=x.
			startUploadScript += "window.open('UploadProgressBar.aspx?UploadID=" + uniqueID + "', 'UploadProgressBar', 'width=500, height=140, left=150, top=100, location=no, menubar=no, status=no, resizable=no, titlebar=no, toolbar=no, scrollbars=no');\r\n";
			startUploadScript += "document.Form1.action = 'default.aspx?UploadID=" + uniqueID + "';\r\n";
			startUploadScript += "document.Form1.submit();\r\n";
			startUploadScript += "}\r\n";
			startUploadScript += "// -->\r\n";
			startUploadScript += "</script>\r\n";

			// Registered under a fixed key, so the block is emitted only once per page.
			this.RegisterClientScriptBlock("uploadStart", startUploadScript);
			// StartUpload opens the popup before it posts the form.
			this.btnUpload.Attributes.Add("onclick", "StartUpload();");
		}
	}
}
