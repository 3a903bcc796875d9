using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SimpleUploadBar
{
	/// <summary>
	/// This class illustrates the use of the UploadBar API
	/// </summary>
	public class Upload : System.Web.UI.Page
	{
		protected System.Web.UI.HtmlControls.HtmlInputFile file1;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnUpload;

		private void Page_Load(object sender, System.EventArgs e)
		{
			RegisterUploadScript();
		}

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

		/// <summary>
		/// Opens the progress popup and posts the form to the upload URL, both with the same id so
		/// that the popup can find this upload's progress.
		/// </summary>
		private void RegisterUploadScript()
		{
			// Generate a UploadID guid and URLEncode it.
			string uniqueID = HttpUtility.UrlEncode(Guid.NewGuid().ToString());

			// Add script to execute when clicking the upload = submit button.
			// This script first opens the progress bar window with the UploadID guid
			// and then modifies the target=form to the upload module using the un-encoded
			// guid.
			string scriptString = "";
			scriptString += "<script type=\"text/javascript\"><!--\r\n";
			scriptString += "function StartUpload()\r\n";
			scriptString += "{\r\n";
			// The popup is opened before submit, so it starts polling while the post is still
			// being sent.
			scriptString += "window.open('UploadProgressBar.aspx?UploadID=" + uniqueID + "', 'UploadProgressBar', 'width=500, height=140, left=150, top=100, location=no, menubar=no, status=no, resizable=no, titlebar=no, toolbar=no, scrollbars=no');\r\n";
			scriptString += "document.Form1.action = 'default.aspx?UploadID=" + uniqueID + "';\r\n";
			scriptString += "document.Form1.submit();\r\n";
			scriptString += "}\r\n";
			scriptString += "// -->\r\n";
			scriptString += "</script>\r\n";

			RegisterClientScriptBlock("uploadStart", scriptString);

			// Attach the eventhandler function to the upload button.
			btnUpload.Attributes.Add("onclick", "StartUpload();");
		}

		/// <summary>
		/// Runs after the whole file has been received.
		/// </summary>
		private void btnUpload_ServerClick(object sender, System.EventArgs e)
		{
			// Show uploaded file information
			this.Response.Write("File uploaded: " + HttpUtility.HtmlEncode(this.file1.PostedFile.FileName));

			// Save uploaded file in the processes Temp folder
			string destinationFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(),"LITUploadExample");
			// CreateDirectory does nothing if the folder already exists.
			System.IO.Directory.CreateDirectory(destinationFolder);

			// GetFileName drops any client-side path, so the file always lands directly in the
			// destination folder.
			string filename = System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(this.file1.PostedFile.FileName));

			// Any older file with the same name is removed before saving.
			if (System.IO.File.Exists(filename))
				System.IO.File.Delete(filename);

			try
			{
				// An empty name means no file was chosen, so nothing is saved or reported saved.
				if (this.file1.PostedFile.FileName != "")
				{
					this.file1.PostedFile.SaveAs(filename);
					this.Response.Write("<br>Saved file into the " + destinationFolder + " directory");
				}
			}
			catch (Exception ex)
			{
				this.Response.Write("<br>Files could not be saved. Exception: " + HttpUtility.HtmlEncode(ex.Message));
			}
		}
	}
}
