namespace InlineUpload2
{
	using System;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// This example takes the data that was uploaded and saves it to a local directory
	/// </summary>	
	public class UploadFiles : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.TextBox txtResults;
		protected System.Web.UI.HtmlControls.HtmlInputFile file1;
		protected System.Web.UI.HtmlControls.HtmlInputFile file2;
		protected System.Web.UI.HtmlControls.HtmlInputFile file4;
		protected System.Web.UI.HtmlControls.HtmlInputFile file3;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnUpload;


		/// <summary>
		/// Runs on every request, including the upload postback, so each render gets a fresh upload
		/// ID and start script.
		/// </summary>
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.btnUpload.ServerClick += new System.EventHandler(this.btnUpload_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        /// <summary>
        /// This is the function that fires when the upload button is clicked 
        /// (the button must be an INPUT of type HIDDEN that is activated by client JavaScript -- this is done so the
        /// progress bar can be displayed BEFORE the upload operation 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpload_ServerClick(object sender, System.EventArgs e)
        {
            // Get the form data from the 4 file upload boxes
            txtResults.Visible = true;
            // FileName is the name the browser sent, which can include the client's path, and it
            // is blank for an empty file box.
            txtResults.Text = "Files uploaded:\r\n"
                + "file field 1 - *" + file1.PostedFile.FileName + "*\r\n"
                + "file field 2 - *" + file2.PostedFile.FileName + "*\r\n"
                + "file field 3 - *" + file3.PostedFile.FileName + "*\r\n"
                + "file field 4 - *" + file4.PostedFile.FileName + "*\r\n";

            // Create the upload directory under the Windows temp directory
            string dirPart = Path.Combine(Path.GetTempPath(), "LITUploadExample");
            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // upload.
            Directory.CreateDirectory(dirPart);

            // Save the files to the upload directory

            // Delete pre-existing files that have the same name (these were not being deleted before, causing the
            // SaveAs to fail)
            string fileName1 = Path.Combine(dirPart, Path.GetFileName(file1.PostedFile.FileName));
            // GetFileName drops any client path, so every file lands directly in dirPart; a blank
            // name makes Path.Combine return dirPart itself.
            string fileName2 = Path.Combine(dirPart, Path.GetFileName(file2.PostedFile.FileName));
            string fileName3 = Path.Combine(dirPart, Path.GetFileName(file3.PostedFile.FileName));
            string fileName4 = Path.Combine(dirPart, Path.GetFileName(file4.PostedFile.FileName));
            // File.Exists is false for the directory path that a blank box yields, so only real
            // files of the same name are deleted.
            if (File.Exists(fileName1)) { File.Delete(fileName1); }
            if (File.Exists(fileName2)) { File.Delete(fileName2); }
            if (File.Exists(fileName3)) { File.Delete(fileName3); }
            if (File.Exists(fileName4)) { File.Delete(fileName4); }

            // Save the uploaded files to disk
            try
            {
                // Only save if the file names are non-blank
                if (file1.PostedFile.FileName != "")
                    file1.PostedFile.SaveAs(fileName1);

                if (file2.PostedFile.FileName != "")
                    file2.PostedFile.SaveAs(fileName2);

                if (file3.PostedFile.FileName != "")
                    file3.PostedFile.SaveAs(fileName3);

                if (file4.PostedFile.FileName != "")
                    file4.PostedFile.SaveAs(fileName4);

                // Reached only when every SaveAs succeeded; a failure partway leaves the earlier
                // files on disk and skips the later ones. Reported only when a field held a file.
                if (file1.PostedFile.FileName + file2.PostedFile.FileName + file3.PostedFile.FileName + file4.PostedFile.FileName != "")
                    txtResults.Text += "\r\nSaved file(s) into the " + dirPart + " directory";

            }
            catch (Exception ex)
            {
                // Only the message is appended, so the file list written above stays visible.
                txtResults.Text += "\r\nFiles could not be saved. Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Generates some JavaScript that redirects the upload data to another page that displays the progress bar
        /// </summary>
        private void RegisterUploadScript()
        {
            // One ID per render ties the form post and the progress frame to the same upload,
            // since both URLs carry it.
            string uniqueId = HttpUtility.UrlEncode(Guid.NewGuid().ToString());

            string scriptString = "";
            scriptString += "<script type=\"text/javascript\"><!--\r\n";
            scriptString += "function StartUpload()\r\n";
            scriptString += "{\r\n";
            // The progress frame is pointed at the ID before the form is submitted, so polling
            // begins while the files are still being sent.
            scriptString += "parent.frames.progressFrame.location.href = 'UploadProgressBarTxn.aspx?UploadID=" + uniqueId + "';\r\n";
            scriptString += "document.Form1.action = 'UploadFiles.aspx?UploadID=" + uniqueId + "';\r\n";
            scriptString += "document.Form1.submit();\r\n";
            scriptString += "}\r\n";
            scriptString += "// -->\r\n";
            scriptString += "</script>\r\n";
            
            // The key "uploadStart" means a second registration in the same request is ignored.
            RegisterClientScriptBlock("uploadStart", scriptString);			
            // The button posts only through StartUpload, which sets the action URL carrying the
            // UploadID.
            btnUpload.Attributes.Add("onclick", "StartUpload();");
        }
    }
}
