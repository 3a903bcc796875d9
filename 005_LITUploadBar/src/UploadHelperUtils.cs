using System;
using System.Collections.Specialized;
using System.Web;
using System.IO;

namespace LIT.UploadBar
{

    /// <summary>
    /// The UploadHelperUtils class provides minor utilities for the upload bar
    /// </summary>
    public class UploadHelperUtils
    {
        /// <summary>
        /// Provides a service that converts a int representing a number of bytes into a readable string (e.g. 700, size returns 700B)
        /// </summary>
        /// <param name="inputBytes"></param>
        /// <returns></returns>
        public static string FormatBytes(long inputBytes)
        {
            // The sign is dropped. Each unit runs up to 4 of the next: 4,095 stays "4,095B" and
            // 4,096 gives "4KB". Division truncates, so 3,000,000 gives "2,929KB".
            inputBytes = Math.Abs(inputBytes);
            if (inputBytes < 4 * 1024) return InsertCommas(inputBytes) + "B";
            else if (inputBytes < 4 * RaisePower(1024, 2)) return InsertCommas(inputBytes / 1024) + "KB";
            else if (inputBytes < 4 * RaisePower(1024, 3)) return InsertCommas(inputBytes / RaisePower(1024, 2)) + "MB";
            else if (inputBytes < 4 * RaisePower(1024, 4)) return InsertCommas(inputBytes / RaisePower(1024, 3)) + "GB";
            return InsertCommas(inputBytes / RaisePower(1024, 4)) + "TB";
        }

        /// <summary>
        /// Returns the number to the power specified. This function may fail silently.
        /// </summary>
        /// <param name="number">The number to be raised to a power</param>
        /// <param name="power">The power to raise the number to</param>
        /// <returns></returns>
        private static long RaisePower(long number, int power)
        {
            // A power below 2 returns number unchanged.
            long result = number;
            for (int i = 1; i < power; i++)
            {
                try
                {
                    result *= number;
                }
                catch
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a string representation of a number with comma separating thousands
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private static string InsertCommas(long input)
        {
            string result = input.ToString();
            // Nothing to do if it's only 3 digits or less
            if (result.Length <= 3) return result;
            // Length 7 ("1234567") gives a first group "1" and the result "1,234,567". When the
            // length divides by 3, the first group is empty and no leading comma is added.
            int firstGroupLength = result.Length % 3;
            string firstGroup = result.Substring(0, firstGroupLength);
            for (int i = firstGroupLength; i < result.Length; i += 3)
            {
                if (firstGroup != "") firstGroup += ",";
                firstGroup += result.Substring(i, 3);
            }
            return firstGroup;
        }

        /// <summary>
        /// Returns a progress bar for the upload (although it can be used as a general progress bar)
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="emptyClass"></param>
        /// <param name="filledClass"></param>
        /// <param name="tableClass"></param>
        /// <returns></returns>
        public static System.Web.UI.HtmlControls.HtmlTable BuildProgressBar(int percentage, string emptyClass, string filledClass, string tableClass)
        {
            // Clamp the percentage
            if (percentage < 0) percentage = 0;
            if (percentage > 100) percentage = 100;
            System.Web.UI.HtmlControls.HtmlTable progressTable = new System.Web.UI.HtmlControls.HtmlTable();
            progressTable.CellPadding = 0;
            progressTable.CellSpacing = 0;
            progressTable.Attributes.Add("class", tableClass);
            System.Web.UI.HtmlControls.HtmlTableRow progressRow = new System.Web.UI.HtmlControls.HtmlTableRow();
            progressTable.Controls.Add(progressRow);
            System.Web.UI.HtmlControls.HtmlTableCell leftCell = new System.Web.UI.HtmlControls.HtmlTableCell();
            System.Web.UI.HtmlControls.HtmlTableCell rightCell = new System.Web.UI.HtmlControls.HtmlTableCell();
            System.Web.UI.HtmlControls.HtmlTableCell centerCell = new System.Web.UI.HtmlControls.HtmlTableCell();
            // The filled and empty cells get the same width, the smaller of percentage and 100
            // minus it. The centre cell takes the rest. At 70%, the sides are 30% each and the
            // centre's 40% uses filledClass.
            int leftOrRightSpace = percentage;
            if (leftOrRightSpace > 50) leftOrRightSpace = 100 - percentage;
            leftCell.Attributes.Add("class", filledClass);
            leftCell.Width = leftOrRightSpace + "%";
            leftCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
            leftCell.Align = "center";
            rightCell.Attributes.Add("class", emptyClass);
            rightCell.Width = leftOrRightSpace + "%";
            rightCell.Controls.Add(new System.Web.UI.LiteralControl("&nbsp;"));
            rightCell.Align = "center";
            centerCell.Controls.Add(new System.Web.UI.LiteralControl(percentage + "%"));
            centerCell.Align = "center";
            // At 0 only a full-width empty cell is shown.
            if (percentage == 0)
            {
                centerCell.Attributes.Add("class", emptyClass);
                centerCell.Width = "100%";
                progressRow.Controls.Add(centerCell);
            }
            else
            {
                if (percentage > 50) centerCell.Attributes.Add("class", filledClass);
                else centerCell.Attributes.Add("class", emptyClass);
                progressRow.Controls.Add(leftCell);
                progressRow.Controls.Add(centerCell);
                progressRow.Controls.Add(rightCell);
            }
            return progressTable;
        }

        /// <summary>
        /// Retrieves an int configuration setting from web.config as specified by the parameters below
        /// </summary>
        /// <param name="keyName">The name of the parameter to retrieve</param>
        /// <param name="sectionName">The section name to search in</param>
        /// <param name="defaultValue">The default value to use if there is a problem retrieving the result</param>
        /// <returns></returns>
        internal static int GetConfig(string keyName, string sectionName, int defaultValue)
        {
            try
            {
                // The section is "lit.uploadbar/" plus sectionName. A missing section or key, or
                // an unparsable value, returns defaultValue without notice.
                System.Collections.IDictionary results = (System.Collections.IDictionary)HttpContext.Current.GetConfig("lit.uploadbar/" + sectionName);
                return int.Parse(results[keyName].ToString());
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Retrieves a bool configuration setting from web.config as specified by the parameters below
        /// </summary>
        /// <param name="keyName">The name of the parameter to retrieve</param>
        /// <param name="sectionName">The section name to search in</param>
        /// <param name="defaultValue">The default value to use if there is a problem retrieving the result</param>
        /// <returns></returns>
        internal static bool GetConfig(string keyName, string sectionName, bool defaultValue)
        {
            try
            {
                System.Collections.IDictionary results = (System.Collections.IDictionary)HttpContext.Current.GetConfig("lit.uploadbar/" + sectionName);
                // bool.Parse takes only "true" or "false", in any case. Text such as "1" gives the
                // default.
                return bool.Parse(results[keyName].ToString());
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Retrieves a string configuration setting from web.config as specified by the parameters below
        /// </summary>
        /// <param name="keyName">The name of the parameter to retrieve</param>
        /// <param name="sectionName">The section name to search in</param>
        /// <param name="defaultValue">The default value to use if there is a problem retrieving the result</param>
        /// <returns></returns>
        internal static string GetConfig(string keyName, string sectionName, string defaultValue)
        {
            try
            {
                System.Collections.IDictionary results = (System.Collections.IDictionary)HttpContext.Current.GetConfig("lit.uploadbar/" + sectionName);
                return results[keyName].ToString();
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Retrieves the registration keys from web.config
        /// </summary>
        /// <returns></returns>
        internal static NameValueCollection GetRegKeys()
        {
            try
            {
                // Null when the section is absent. The caller treats null as not registered.
                NameValueCollection results = (NameValueCollection)HttpContext.Current.GetConfig("lit.uploadbar/registrationCodes");
                return results;
            }
            catch (Exception exception)
            {
                exception = exception;
                return null;
            }
        }

        /// <summary>
        /// Removes any characters from a string that are not allowed for path names
        /// </summary>
        /// <param name="inString">The string to remove illegal characters from</param>
        /// <returns></returns>
        internal static string MakeSafeFileName(string inString)
        {
            // Each invalid path character becomes one space, so the length never changes.
            // ReplaceFileName relies on this to overwrite the name in place.
            if (inString == null) return null;
            string result = "";
            foreach (char inChar in inString.ToCharArray())
            {
                bool found = false;
                foreach (char matchChar in Path.InvalidPathChars)
                {
                    if (matchChar == inChar)
                    {
                        found = true;
                        break;
                    }
                }
                if (found) result += " ";
                else result += inChar;
            }
            return result;
        }

    }
}
