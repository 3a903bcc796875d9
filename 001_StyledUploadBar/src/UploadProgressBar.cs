using System;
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
	/// Summary description for UploadProgressBar.
	/// </summary>
	public class UploadProgressBar : System.Web.UI.Page
	{
		#region Controls declaration

		protected System.Web.UI.WebControls.Label lblFileName;
		protected System.Web.UI.WebControls.PlaceHolder plcProgressBar;
		protected System.Web.UI.WebControls.Label lblBytesRead;
		protected System.Web.UI.WebControls.Label lblBytesTotal;

		#endregion

		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Not working ? Check out if the ID is in the URL
			string uniqueId;
			// Without an UploadID there is nothing to poll, so the window closes and no reload is
			// scheduled.
			if(Request.QueryString["UploadID"] != null)
				uniqueId = Request.QueryString["UploadID"];
			else
			{
				// No upload ID in the URL - just close the window
				CloseWindow();
				return;
			}

			string fileName = null;
			int percentage = 0;
			int total = 0;
			int bytesRead = 0;
			int timeToCompletion = 0;
			double dataRate = 0;

			bool completed = false;
			string[] uploadedFiles = null;

			bool gotStatus = UploadDetails.GetStatus(
				uniqueId, 
				ref fileName,
				ref bytesRead,
				ref total,
				ref percentage,
				ref completed,
				ref uploadedFiles,
				ref timeToCompletion,
				ref dataRate);

			// With no status, zeros and "unknown" are shown and the page keeps reloading; polling
			// ends only once the status reports completed.
			if(gotStatus == false)
			{
				// We couldn't get upload status - maybe the upload hasn't started
				// In this case we'll loop until we get the status

				// We couldn't get the status - figures ? It's either not started,
				// finished, got lost...aborted -> just display waiting info
				bytesRead = 0;
				total = 0;
				percentage = 0;
				fileName = "unknown";
			}

			// If both files are uploaded (or - upload aborted), close the progress bar window
			if(completed == true)
			{
				// Clear progress and close the window
				UploadDetails.ClearProgress(uniqueId);
				// Progress is cleared first, and this branch schedules no reload, so polling stops
				// here.
				CloseWindow();
			}
			else
			{
                // Build and display the progress bar
                plcProgressBar.Controls.Add(LIT.UploadBar.UploadHelperUtils.BuildProgressBar(
                    percentage,
                    "progressBarFillerCell",
                    "progressBarCell",
                    "progressBarTable"
                    ));

                // Display current total and bytes read
				try
				{
					// The int is widened to long for FormatBytes; if formatting fails, the raw
					// count is shown instead, e.g. 2048 as <2048>.
					long longTotal = long.Parse(total.ToString());
					lblBytesTotal.Text = UploadHelperUtils.FormatBytes(longTotal);
				}
				catch
				{
					// Angle brackets are written as entities because the label text renders as
					// HTML.
					lblBytesTotal.Text = "&lt;" + total.ToString() + "&gt;";
				}

				try
				{
					long longRead = long.Parse(bytesRead.ToString());
					lblBytesRead.Text = UploadHelperUtils.FormatBytes(longRead);
				}
				catch
				{
					lblBytesRead.Text = "&lt;" + bytesRead.ToString() + "&gt;";
				}

				// Display current file
				lblFileName.Text = "&lt;" + HttpUtility.HtmlEncode(fileName) + "&gt;";

				// Schedule reload of this web page in one second
				ScheduleReload(uniqueId, 1);
			}
		}

		#endregion

		#region Helper methods

		private void CloseWindow()
		{
			string CloseWindow = "";
			CloseWindow += "<script language=\"javascript\">\r\n";
			CloseWindow += "<!--\r\n";
			CloseWindow += "window.close();\r\n";
			CloseWindow += "//-->\r\n";
			CloseWindow += "</script>\r\n";

			this.RegisterClientScriptBlock("close", CloseWindow);
		}

		private void ScheduleReload(string uniqueId, int reloadSeconds)
		{
			string refreshScript = "";
			refreshScript += "<script type=\"text/javascript\"><!--\r\n";
			// Apostrophes become %27 because the URL sits inside a single-quoted JavaScript
			// string.
			string reloadUrl = "UploadProgressBar.aspx?UploadID=" + HttpUtility.UrlEncode(uniqueId).Replace("'", "%27");
			// Seconds are converted to milliseconds for setTimeout: 1 becomes 1000.
			refreshScript += "setTimeout(\"document.location.href = '" + reloadUrl + "';\"," + reloadSeconds * 1000 + ");";
			refreshScript += "// -->\r\n";
			refreshScript += "</script>\r\n";

			// Startup scripts are emitted after the form's controls, so the reload is set once the
			// page content is in place.
			this.RegisterStartupScript("reload", refreshScript);		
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

	}
}
