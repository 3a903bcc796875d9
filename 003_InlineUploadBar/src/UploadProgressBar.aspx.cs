/*
 * Renders an upload status page that runs inside a frame and talks to its parent through script
 * calls to parent.showProgressPanel. Page_Load takes the UploadID from the query string and asks
 * UploadDetails.GetStatus for progress, byte counts, rate, time left, file names and a completion
 * flag. While the upload is unfinished it fills the labels and the progress bar, then schedules a
 * reload of itself one second later with the same ID. That repeats until GetStatus reports
 * allDone, which clears the stored progress and hides the panel. Whether the file list is expanded
 * is kept in Session["displayList"] across these reloads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LIT.UploadBar;

namespace InlineUploadBar 
{
	public class UploadProgressBar : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label lblFileName;
		protected System.Web.UI.WebControls.PlaceHolder plcProgressBar;
		protected System.Web.UI.WebControls.Label lblBytesRead;
		protected System.Web.UI.WebControls.PlaceHolder plcAllFiles;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnMore;
		protected System.Web.UI.WebControls.Label lblDataRate;
		protected System.Web.UI.WebControls.Label lblTimeRemaining;
		protected System.Web.UI.WebControls.Label lblBytesTotal;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// The unique upload identifier
			string uploadID;
			// Without an ID there is nothing to poll, so the parent is told to hide the panel and
			// no reload is scheduled, which ends the polling loop.
			if (null != Request.QueryString["UploadID"]) 
			{
				uploadID = Request.QueryString["UploadID"];
			}
			else
			{
				CloseWindow();
				return;
			}
            ShowWindow();

			// These variables receive the upload details

			string statusText = null, dataRate, timeRemaining;
			string progress, totalLength, completeLength;
			int numericProgress = 0, numericCompleteLength = 0, numericTotalLength = 0, secondsToGo = 0;
			double transferRate = 0;
			bool allDone = false;
			string [] uploadedFiles = null;

			// When GetStatus returns false, every display string becomes "unknown", but the
			// numeric values keep their zero defaults, so the progress bar below is built at 0.
			if (!UploadDetails.GetStatus(uploadID, ref statusText, ref numericCompleteLength,
				ref numericTotalLength, ref numericProgress, ref allDone, ref uploadedFiles, ref secondsToGo, 
				ref transferRate))
			{
				progress = "unknown";
				completeLength = "unknown";
				totalLength = "unknown";
				statusText = "unknown";
				timeRemaining = "unknown";
				dataRate = "unknown";
			}
			else
			{
				progress = numericProgress.ToString();
				completeLength = numericCompleteLength.ToString();				
				totalLength = numericTotalLength.ToString();

				// The rate is truncated to whole bytes before formatting, and a zero or negative
				// rate is reported as unknown.
				if (transferRate > 0)
					dataRate = UploadHelperUtils.FormatBytes((long)transferRate);
				else
					dataRate = "unknown";

				// Seconds become an hh:mm:ss string, for example 125 gives "00:02:05", while a
				// negative count means no estimate.
				if (secondsToGo >= 0)
					timeRemaining = (new TimeSpan(0, 0, secondsToGo)).ToString();
				else
					timeRemaining = "unknown";
			} 

			// Done
			if (allDone) 
			{
				UploadDetails.ClearProgress(uploadID);
				CloseWindow();
			}
			else
			{
				// Progress
				plcProgressBar.Controls.Add(UploadHelperUtils.BuildProgressBar(numericProgress,
					"progressBarFillerCell", "progressBarCell", "progressBarTable"));

					// The string was produced from an int, so parsing fails only for "unknown",
					// which then displays as "<unknown>" through the encoded angle brackets.
					try {
						long bytesRetrievedValue = Int64.Parse(completeLength);
						lblBytesRead.Text = UploadHelperUtils.FormatBytes(bytesRetrievedValue);
					}
					catch {
						lblBytesRead.Text = "&lt;" + completeLength + "&gt;";
					}

					try {
						long bytesTotalValue = Int64.Parse(totalLength);
						lblBytesTotal.Text = UploadHelperUtils.FormatBytes(bytesTotalValue);
					}
					catch {
						lblBytesTotal.Text = "&lt;" + totalLength + "&gt;";
					}

				// The status text is HTML-encoded before being wrapped in literal angle brackets,
				// so markup in it is shown rather than rendered.
				lblFileName.Text = "&lt;" + HttpUtility.HtmlEncode(statusText) + "&gt;";

				lblDataRate.Text = dataRate;
				lblTimeRemaining.Text = timeRemaining;

				// Show list of files (even if empty)
				if (null != Request.QueryString["toggleList"])
					ToggleListDisplay();
				ShowFileList(uploadedFiles);

				// Add the code to reload
				ScheduleReload(uploadID, 1);
			}
		}

		/// <summary>
		/// Emits script that tells the parent page to hide the progress panel.
		/// </summary>
		private void CloseWindow()
		{
			string strCloseJS="";			

			strCloseJS+="<script language=\"javascript\">\r\n";
			strCloseJS+="<!--\r\n";
			strCloseJS+="parent.showProgressPanel(false);\r\n";	
			strCloseJS+="//-->\r\n";
			strCloseJS+="</script>\r\n";

			RegisterClientScriptBlock("close", strCloseJS);
		}

		private void ShowWindow()
		{
			string strShowJS="";			

			strShowJS+="<script language=\"javascript\">\r\n";
			strShowJS+="<!--\r\n";
			strShowJS+="parent.showProgressPanel(true);\r\n";	
			strShowJS+="//-->\r\n";
			strShowJS+="</script>\r\n";

			RegisterClientScriptBlock("show", strShowJS);
		}	

		private void ScheduleReload(string uniqueId, int reloadSeconds)
		{
			string strReloadJS="";

			strReloadJS+="<script type=\"text/javascript\"><!--\r\n";
			// The ID is URL-encoded so the reload address stays valid. The client-side toggleList
			// variable decides whether the next load flips the list display.
			string formUrl = "UploadProgressBar.aspx?UploadID=" + HttpUtility.UrlEncode(uniqueId);	
			strReloadJS+=
				"setTimeout(\"document.location.href = '" + formUrl + "' + " +
				"(toggleList ? '&ToggleList=true' : '');\"," + (reloadSeconds * 1000) + ");";
			strReloadJS+="// -->\r\n";
			strReloadJS+="</script>\r\n";

			RegisterStartupScript("reload", strReloadJS);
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


		/// <summary>
		/// A missing session value counts as "false", so the first toggle sets it to "true" and
		/// each later toggle flips it.
		/// </summary>
		private void ToggleListDisplay()
		{
			string isDisplayed;
			if (null == Session["displayList"])
				isDisplayed = "false";
			else
				isDisplayed = Session["displayList"].ToString();

			if (isDisplayed == "true")
				Session["displayList"] = "false";
			else
				Session["displayList"] = "true";
		}

		/// <summary>
		/// The More/Less button stays hidden unless at least two names are present.
		/// </summary>
		private void ShowFileList(string[] fileNames)
		{
			// Hide button
			btnMore.Visible = false;

			// Display
			if (null != fileNames && fileNames.Length > 1)
			{
				object oIsDisplayed = Session["displayList"];
				btnMore.Value = "More >>";

				if (null != oIsDisplayed && oIsDisplayed.ToString() == "true") 
				{
					// Show all the files in a list
					HtmlSelect selFileList = new HtmlSelect();
					selFileList.Size = 5;
					// Every name except the last is listed, so three names give two items and the
					// plural heading "Files".
					for (int i = 0; i < fileNames.Length - 1; i++)
					{
						selFileList.Items.Add(new ListItem(fileNames[i]));
					}
					plcAllFiles.Controls.Add(new LiteralControl("<b>File" 
						+ (fileNames.Length<=2?"":"s") + " uploaded</b><br />"));
					plcAllFiles.Controls.Add(selFileList);
					btnMore.Value = "Less <<";
				}
                btnMore.Visible = true;
			}
		}
	}
}
