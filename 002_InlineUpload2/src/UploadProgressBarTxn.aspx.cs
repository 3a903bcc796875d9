namespace InlineUpload2
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	/// This page uses a javascript to display the upload progress bar
	/// </summary>
	public class UploadProgressBarTxn : System.Web.UI.Page
	{		
		protected System.Web.UI.WebControls.Label lblFileName;
		protected System.Web.UI.WebControls.PlaceHolder plcAllFiles;
		protected System.Web.UI.WebControls.PlaceHolder plcProgressBar;
		protected System.Web.UI.WebControls.Label lblBytesRead;
		protected System.Web.UI.WebControls.Label lblBytesTotal;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnMore;


		/// <summary>
		/// Each poll renders a script that pushes the current status to the parent frame and, while
		/// an upload is in progress, schedules the next poll.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			String uniqueId = "";
			String javascriptStr = "";	
			// True when the URL has no UploadID; GetStatus can also set it through its ref
			// argument.
			bool isNew = false;

			// Retrieve the Unique Id.  -- This should have been supplied in the URL string
			if (Request.QueryString["UploadID"] != null)
				uniqueId = Request.QueryString["UploadID"];
			else
				isNew = true;

			string clientName = "";
			string dataRate = "";
			string timeRemaining = "";
			string[] clientFiles = new string[2]{"", ""};
			int percentage = 0;
			int bytesRead = 0;
			int bytesTotal = 0;
			int secondsRemaining = 0;
			double bytesPerSecond = 0;

			// Use the progress information to prepare a string that will be used in the client-side JavaScript to update
			// the progress bar
			string percentageString = "";
			string bytesReadString = "";
			string bytesTotalString = "";

			// Ping the server to get the progress of the upload
			if (!isNew && !LIT.UploadBar.UploadDetails.GetStatus(uniqueId, ref clientName, ref bytesRead, ref bytesTotal, ref percentage, ref isNew, ref clientFiles, ref secondsRemaining, ref bytesPerSecond))
			{
				// This means an upload bar was never initialized
				percentageString = "0";
				bytesReadString = "0";
				bytesTotalString = "0";
				
				// Placeholders shown when GetStatus finds no upload for this ID.
				clientName = "No file detected";
				timeRemaining = "unknown";
				dataRate = "unknown";
			}
			else
			{
				// Means there WAS an upload bar (which is normal behavior)
				percentageString = percentage.ToString();
				// Also reached when isNew was true, where GetStatus is not called and the counts
				// stay at zero.
				bytesReadString = bytesRead.ToString();
				bytesTotalString = bytesTotal.ToString();
                
				// The cast drops the fraction, so 12.9 is formatted as 12.
				if (bytesPerSecond > 0)
					dataRate = LIT.UploadBar.UploadHelperUtils.FormatBytes((long)bytesPerSecond);
				else
					dataRate = "unknown";

				// TimeSpan formats seconds as h:mm:ss, so 90 seconds shows as 00:01:30.
				if (secondsRemaining >= 0)
					timeRemaining = new TimeSpan(0,0,secondsRemaining).ToString();
				else
					timeRemaining = "unknown";					
			}
		 
			// Create the JavaScript to execute on the client side
			javascriptStr += "<script type=\"text/javascript\"><!--\r\n";

			// Add the script to update the opener window
			javascriptStr += "function SendProgressInformation()\r\n";
			javascriptStr += "{\r\n";
			javascriptStr += " \r\n";
			
			// With no upload in progress the form panel is shown and no reload is scheduled, so
			// polling stops here.
			if (isNew)
			{
				javascriptStr += "parent.DisplayPanel('panelForm');\r\n";
			}
			else
			{
				// Every value below is placed inside single quotes, which is why the client name
				// and file list pass through JsEncode.
				javascriptStr += "parent.DisplayPanel('panelProgress');\r\n";

				// Update the progress bar
                // Escape the client name (including Windows backslash characters) for use in a JavaScript string
				javascriptStr += "parent.UpdateProgressBar('" +                    
					JsEncode(clientName) + "', '" +
					ShowFileList(clientFiles) + "', '" +
					percentageString + "', '" +
					timeRemaining + "', '" +
					dataRate + "', '" +
					LIT.UploadBar.UploadHelperUtils.FormatBytes(Int64.Parse(bytesReadString)) + "', '" +
					LIT.UploadBar.UploadHelperUtils.FormatBytes(Int64.Parse(bytesTotalString)) + "');\r\n";

				// Reload this window to run this popup script again, using the setTimeout method.
				ScheduleReload(uniqueId, 1);
			}
		
			javascriptStr += "}\r\n";

			// Display this page's file list and progress bar
			javascriptStr += "SendProgressInformation();\r\n";
			javascriptStr += "// -->\r\n";

			// Close this js script section
			javascriptStr += "</script>\r\n";
		
			RegisterClientScriptBlock("progressTxn", javascriptStr);
		}

		/// <summary>
		/// This method schedules a reload of the progress bar popup and passes the unique id and the control file name
		/// </summary>
		/// <param name="uniqueId">The unique id of this upload</param>
		/// <param name="reloadSeconds">The number of seconds to wait before reschedule</param>
		private void ScheduleReload(string uniqueId, int reloadSeconds)
		{
			// Register a piece of popup javascript to run when this window opens
			String javascriptStr = "";	
			javascriptStr += "<script type=\"text/javascript\"><!--\r\n";

			// Build the string to access this page again (to update the progress bar)			
			string urlString = "UploadProgressBarTxn.aspx?UploadID=" + HttpUtility.UrlEncode(uniqueId).Replace("'", "%27");
            // The URL sits in a single-quoted string nested in a double-quoted one, hence quotes
            // becoming %27; reloadSeconds of 1 gives a 1000 ms timer, and ToggleList=true is
            // appended when the client variable toggleList is truthy.
            javascriptStr += "setTimeout(\"document.location.href = '" + urlString + "' + (toggleList ? '&ToggleList=true' : '');\"," + (reloadSeconds * 1000) + ");";

			javascriptStr += "// -->\r\n";
			javascriptStr += "</script>\r\n";

			// The startup block goes at the end of the form, after the page content; the key
			// "reload" allows one timer per render.
			RegisterStartupScript("reload", javascriptStr);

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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Flips Session displayList between the strings "true" and "false"; a missing value counts
		/// as "false", so the first call stores "true".
		/// </summary>
		private void ToggleListDisplay()
		{
			// This procedure reverses the current display setting of the client list
			string TempVar;

			if (Session["displayList"] == null) 
				TempVar = "false";
			else
				TempVar = (Session["displayList"]).ToString();              

			if (TempVar == "true")
				Session["displayList"] = "false";
			else
				Session["displayList"] = "true";
	
		}
	
		/// <summary>
		/// Builds a string containing all the file names
		/// </summary>
		/// <param name="fileNames">An array containing all the names of the uploaded client files</param>
		private string ShowFileList(string[] fileNames)
		{
			string tempString = "";

			if (fileNames != null && fileNames.Length > 1)
			{
				for (int i=0; i<fileNames.Length-1; i++)
				{
					string attachName = fileNames[i];
					// HtmlEncode comes first because the list is shown as HTML joined by <BR>;
					// JsEncode then makes the result fit inside the quoted script argument.
					tempString += JsEncode(HttpUtility.HtmlEncode(attachName)) + "<BR>";
				}
			}

			return tempString;		
		}

        /// <summary>
        /// Escapes a value so it can be placed inside a single- or double-quoted JavaScript string literal
        /// </summary>
        /// <param name="inputString">The string to be processed</param>
        private static string JsEncode(string inputString)
        {
            // A null input gives an empty string rather than an exception.
            if (inputString == null)
                return "";

            System.Text.StringBuilder sb = new System.Text.StringBuilder(inputString.Length);
            foreach (char c in inputString)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces occurrences of single slashes with 2 slashes in order to prevent problems with backslashes in
        /// file paths.  If the string has already had occurrences of 2 slashes, the string will now have 4 slashes
        /// for each of those occurrences -- tough luck!
        /// </summary>
        /// <param name="inputString">The string to be processed</param>
        private void DoubleSlashes(ref string inputString) 
        {					
            string prettyString = "";
            for (int i=0; i<inputString.Length; i++)
            {
                string theChar = inputString.Substring(i,1);

                // The verbatim literals are one and two backslashes, so C:\a becomes C:\\a.
                if (theChar == @"\")
                    prettyString += @"\\"; // Works - don't worry about the weird syntax
                else
                    prettyString += theChar;
            }
            inputString = prettyString;
        }
    }
}
