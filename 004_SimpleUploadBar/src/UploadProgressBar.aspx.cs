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
	/// Popup page polled once per second for one upload's progress. Each request either shows the
	/// current figures and schedules the next reload, or clears the progress and closes the window.
	/// </summary>
	public class UploadProgressBar : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblBytesTotal;
		protected System.Web.UI.WebControls.Label lblBytesRead;
		protected System.Web.UI.WebControls.Label lblPercentage;
		protected System.Web.UI.WebControls.Label lblFileName;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Read the id from the querystring
			string uniqueId;
			if (Request.QueryString["UploadID"] != null)
				uniqueId = Request.QueryString["UploadID"];
			else 
			{
				// We can't find the unique id of the progress, so we
				// just close the window.
				CloseWindow();
				return;
			}

			// Read the progress from the upload detail table
			string fileName = null;
			// Zero and null are the defaults left in place if GetStatus does not fill a value.
			int bytesRead = 0, bytesTotal = 0, percentage = 0, timeToCompletion = 0;
			double dataRate = 0;
			bool complete = false;
			string[] fileList = null;
			LIT.UploadBar.UploadDetails.GetStatus(uniqueId,
													ref fileName,
													ref bytesRead,
													ref bytesTotal, 
													ref percentage,
													ref complete, 
													ref fileList,
													ref timeToCompletion,
													ref dataRate);

			// The label shows "unknown" rather than an empty file name.
			if (fileName == null)
				fileName = "unknown";

			// Check if the upload has been finished
			if (complete)
			{
				// The upload has finished or has been aborted
				// So we delete the progress and close the window
				LIT.UploadBar.UploadDetails.ClearProgress(uniqueId);
				// The progress is cleared before closing, so a later poll with the same id gets no
				// stale data.
				CloseWindow();
			}
			else 
			{
				// The upload has not yet finished
				// update the status and reload
				// for the next reading
				lblBytesRead.Text = bytesRead.ToString();
				lblBytesTotal.Text = bytesTotal.ToString();
				// The file name comes from the upload request, so it is HTML-encoded before being
				// shown.
				lblFileName.Text = HttpUtility.HtmlEncode(fileName);
				lblPercentage.Text = percentage.ToString();
				// No reload is scheduled on the complete path, so polling ends once the window
				// closes.
				ScheduleReload(uniqueId, 1);
			}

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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void CloseWindow()
		{
			// Register close script 
			string scriptString = "";
			scriptString += "<script language=\"javascript\">\r\n"; 
			scriptString += "<!--\r\n"; 
			scriptString += "window.close();\r\n"; 
			scriptString += "//-->\r\n"; 
			scriptString += "</script>\r\n";
			RegisterClientScriptBlock("close", scriptString);
		}

		private void ScheduleReload(string uniqueId, int reloadSeconds)
		{
			// Register script block tht reload the page.
			string scriptString = "";
			scriptString += "<script type=\"text/javascript\"><!--\r\n";
			// The id is URL-encoded again because it was read back decoded from the query string.
			string url = "UploadProgressBar.aspx?UploadID=" + HttpUtility.UrlEncode(uniqueId);
			// setTimeout takes milliseconds. For example, 1 second becomes 1000.
			scriptString += "setTimeout(\"document.location.href = '" + url + "';\"," + reloadSeconds*1000 + ");";
			scriptString += "// -->\r\n";
			scriptString += "</script>\r\n";
			RegisterStartupScript("reload", scriptString);
		}
	}
}
