/*
 * Serves a form with four file inputs and starts an upload that another frame can track. Each load
 * registers a StartUpload script built around a fresh GUID. Clicking the button points the sibling
 * progressFrame at UploadProgressBar.aspx and posts Form1 back here, both with that ID in the
 * query string, which is the key the progress page polls with. On the server click, each non-empty
 * posted file is saved under a LITUploadExample folder in the temp directory, and the names and
 * outcome are reported in txtResults.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LIT.UploadBar;

namespace InlineUploadBar 
{
	public class UploadSubmission : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox txtResults;
		protected System.Web.UI.HtmlControls.HtmlInputFile file1;
		protected System.Web.UI.HtmlControls.HtmlInputFile file2;
		protected System.Web.UI.HtmlControls.HtmlInputFile file4;
		protected System.Web.UI.HtmlControls.HtmlInputFile file3;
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

		private void btnUpload_ServerClick(object sender, System.EventArgs e)
		{
			txtResults.Visible = true;
			// Asterisks frame each name, so an empty field shows as "**".
			txtResults.Text = "Files uploaded:\r\nfile field 1 - *" + 
				file1.PostedFile.FileName + "*\r\nfile field 2 - *" +
				file2.PostedFile.FileName + "*\r\nfile field 3 - *" + 
				file3.PostedFile.FileName+ "*\r\nfile field 4 - *" + 
				file4.PostedFile.FileName + "*\r\n";

			// Get the Temp directory
			string path = System.IO.Path.Combine(
				System.IO.Path.GetTempPath(), "LITUploadExample");
			// Creating a folder that already exists is not an error, so this runs on every upload.
			System.IO.Directory.CreateDirectory (path);

			// Create the full path to save the files
			string file1Path = System.IO.Path.Combine(path, 
				System.IO.Path.GetFileName(file1.PostedFile.FileName));
			string file2Path = System.IO.Path.Combine(path,
				System.IO.Path.GetFileName(file2.PostedFile.FileName));
			string file3Path = System.IO.Path.Combine(path,
				System.IO.Path.GetFileName(file3.PostedFile.FileName));
			string file4Path = System.IO.Path.Combine(path,
				System.IO.Path.GetFileName(file4.PostedFile.FileName));

			// Delete the file if it exists.
			if (System.IO.File.Exists(file1Path)) 
				System.IO.File.Delete(file1Path);
			if (System.IO.File.Exists(file2Path)) 
				System.IO.File.Delete(file2Path);
			if (System.IO.File.Exists(file3Path)) 
				System.IO.File.Delete(file3Path);
			if (System.IO.File.Exists(file4Path)) 
				System.IO.File.Delete(file4Path);

			// Save the files
			try
			{
				if (file1.PostedFile.FileName != "")
					file1.PostedFile.SaveAs (file1Path);
				if (file2.PostedFile.FileName != "")
					file2.PostedFile.SaveAs (file2Path);
				if (file3.PostedFile.FileName != "")
					file3.PostedFile.SaveAs (file3Path);
				if (file4.PostedFile.FileName != "")
					file4.PostedFile.SaveAs (file4Path);

				// Reported only when a field held a file.
				if (file1.PostedFile.FileName + file2.PostedFile.FileName + file3.PostedFile.FileName + file4.PostedFile.FileName != "")
					txtResults.Text +=  "\r\nSaved file(s) into the " + path + " directory";
			}
			catch (Exception exc)
			{
				// A failure stops the remaining saves, but any file already saved stays on disk.
				txtResults.Text +=  "\r\nFiles could not be saved. Exception: " + exc.Message;
			}
		}

		private void RegisterUploadScript()
		{
			// A new GUID is made on every load, postbacks included, so each rendered form tracks
			// its own upload.
			string uniqueId = Guid.NewGuid().ToString();
			// A GUID string holds only hex digits and hyphens, so the encoding leaves it
			// unchanged.
			uniqueId= HttpUtility.UrlEncode(uniqueId);
			string strOnClientClickScript="";

			strOnClientClickScript+="<script type=\"text/javascript\"><!--\r\n";
			strOnClientClickScript+="function StartUpload()\r\n";
			strOnClientClickScript+="{\r\n";
			strOnClientClickScript+= "parent.frames.progressFrame.location.href = 'UploadProgressBar.aspx?UploadID=" + uniqueId + "';\r\n";
			strOnClientClickScript+= "document.Form1.action = 'UploadSubmission.aspx?UploadID=" + uniqueId + "';\r\n";
			strOnClientClickScript+="document.Form1.submit();\r\n";
			strOnClientClickScript+="}\r\n";
			strOnClientClickScript+="// -->\r\n";
			strOnClientClickScript+="</script>\r\n";

			RegisterClientScriptBlock("uploadStart", strOnClientClickScript);

			// The button's client click runs StartUpload, which redirects the progress frame
			// before posting the form.
			btnUpload.Attributes.Add("onclick", "StartUpload();");
		}
	}
}
