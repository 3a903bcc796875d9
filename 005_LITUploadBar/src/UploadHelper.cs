using System;
using System.IO;
using System.Reflection;
using System.Web;

namespace LIT.UploadBar
{
    /// <summary>
    /// HTTP module that reads the request body itself, in chunks, at BeginRequest. This lets
    /// progress be published under the upload id while the body arrives. The collected bytes are
    /// then handed back to the worker request for normal processing.
    /// </summary>
    public class UploadHelper : System.Web.IHttpModule
    {
        /// <summary>
        /// One slot of the rolling sample behind the rate estimate: bytes received and seconds
        /// taken in one measured period.
        /// </summary>
        private class UploadStats
        {
            public int bytesTransferred;
            public double transferTime;
        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(this.BeginRequestHandler);
        }
        public void Dispose() { }

        private void BeginRequestHandler(object source, EventArgs eventArgs)
        {
            HttpRequest Request = HttpContext.Current.ApplicationInstance.Request;
            int contentLength = Request.ContentLength;
            // Requests with no body pass through untouched.
            if (contentLength <= 0) return; // No content

            // Check software is registered
            ulong REG_DIVERSIFIER_UPLOADER = 1874;
            string uploadFieldIdName = UploadHelperUtils.GetConfig("uploadIDQueryField", "core", "UploadID");
            string uniqueId = null;
            // Only requests carrying the upload id in the query string are intercepted.
            if (Request.QueryString[uploadFieldIdName] != null) uniqueId = Request.QueryString[uploadFieldIdName];
            else return; // Silent fail

            // The diversifier is built in steps here, below and after the worker request fetch.
            // CheckRegistrationKeys uses the final value, so these steps and their order must be
            // kept together.
            REG_DIVERSIFIER_UPLOADER *= 256 * 256;
            string regDiversifier = UploadHelperUtils.GetConfig("keys", "registration/registrationCode", "");
            REG_DIVERSIFIER_UPLOADER += 44271;
            HttpApplication application = (HttpApplication)source;

            // Get ready for reflection
            BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public |
            BindingFlags.NonPublic;

            // Fetch the worker request
            HttpWorkerRequest workerRequest = GetWorkerRequest(application, bindingFlags);
            REG_DIVERSIFIER_UPLOADER <<= 2;

            // Create the blank holders for the uploads
            byte[] headerBytes = null;
            byte[] headerBytesOld = null;
            byte[] formDataBytes = null;
            int totalFormBytesRead = 0;
            string lastBlockString = "";
            int lastFindLocation = 0;
            string[] fileList = new string[0];
            // The name of the uploaded file
            string fileName = null;
            int timeToCompletion = -1;
            double dataRate = -1;
            string hostName = Request.Url.Host;
            string machineName = Environment.MachineName;

            // Check we are registered
            if (!CheckRegistrationKeys(hostName, machineName, REG_DIVERSIFIER_UPLOADER))
            {
                // The message takes the place of the file name. 0 of 1 bytes shows 0% and not
                // completed. The body is left for normal processing.
                UpdateProgress(uniqueId, "The software is not registered" + hostName, 0, 1, new string[0], -1, -1);
                return;
            }

            // Clear any old upload details from memory
            UploadDetails.ClearOldUploadDetails();

            // Fetch the parameters (defaulting if required)
            int chunkSize = UploadHelperUtils.GetConfig("chunkSize", "optional", 8);
            // Settings are in kilobytes, and non-positive values fall back to 8 KB chunks.
            if (chunkSize <= 0) chunkSize = 8;
            chunkSize *= 1024;
            int sampleSize = UploadHelperUtils.GetConfig("sampleSize", "optional", 32);
            if (sampleSize <= 0) sampleSize = 32;
            // With the defaults, 32 KB over 8 KB chunks gives a rate averaged over 4 chunks.
            sampleSize *= 1024;
            bool safeFileNames = UploadHelperUtils.GetConfig("safeFileNames", "optional", false);

            // Bytes the server already preloaded count as read before any chunk is requested.
            headerBytes = workerRequest.GetPreloadedEntityBody();
            // With nothing preloaded, the whole body is read below
            if (headerBytes == null) headerBytes = new byte[0];
            // The form data buffer grows with the bytes actually received rather than the declared length
            MemoryStream formData = new MemoryStream();
            totalFormBytesRead = headerBytes.Length;
            // The preloaded bytes are scanned before the first progress update, so the first file
            // name can show at once.
            UpdateFileName(ref headerBytes, ref headerBytesOld, Request, safeFileNames, ref fileName, ref lastBlockString, ref lastFindLocation, ref fileList);
            UpdateProgress(uniqueId, fileName, totalFormBytesRead, contentLength, fileList, timeToCompletion, dataRate);

            // Set up our speed/time calculation holders
            UploadStats[] stats;
            InitialiseTimeSamples(chunkSize, sampleSize, out stats);
            // Setup the counting and timing variables
            int sampleLocation = 0;
            int bytesTransferredInThisPeriod = 0;
            System.DateTime oldTime = DateTime.Now;

            // Read the rest of the data
            while (contentLength > totalFormBytesRead)
            {
                // Move the bytes from headerbytes to headerbytesOld because it's the way the old code did it
                headerBytesOld = headerBytes;

                // Read the bit of the form
                int thisChunkSize = chunkSize;
                // The last chunk shrinks to the bytes still expected, so reads never go past
                // ContentLength. With 100,000 declared and 96,000 read, an 8,192 chunk becomes
                // 4,000.
                if (contentLength - totalFormBytesRead < chunkSize) thisChunkSize = contentLength - totalFormBytesRead;
                headerBytes = new byte[thisChunkSize];
                int chunkBytesRead = workerRequest.ReadEntityBody(headerBytes, headerBytes.Length);
                if (chunkBytesRead <= 0)
                {
                    // No more data is arriving, keep what has been read so far
                    headerBytes = headerBytesOld;
                    break;
                }
                // ReadEntityBody may return fewer bytes than asked. The buffer is trimmed so later
                // steps, which use headerBytes.Length, count only real bytes.
                if (chunkBytesRead < headerBytes.Length)
                {
                    byte[] readBytes = new byte[chunkBytesRead];
                    Array.Copy(headerBytes, 0, readBytes, 0, chunkBytesRead);
                    headerBytes = readBytes;
                }
                totalFormBytesRead += headerBytes.Length;

                // Update the figures
                UpdateFileName(ref headerBytes, ref headerBytesOld, Request, safeFileNames, ref fileName, ref lastBlockString, ref lastFindLocation, ref fileList);
                // The previous block is written only now, after UpdateFileName, because
                // ReplaceFileName can overwrite its tail when a file name straddles the block
                // boundary. The current block is held back for the same reason.
                formData.Write(headerBytesOld, 0, headerBytesOld.Length);
                // Bytes accumulate across calls until UpdateEstimates sees a measurable interval
                // and resets the count.
                bytesTransferredInThisPeriod += headerBytes.Length;
                UpdateEstimates(ref oldTime, ref bytesTransferredInThisPeriod, ref stats, chunkSize, contentLength - totalFormBytesRead, ref sampleLocation, ref timeToCompletion, ref dataRate);
                UpdateProgress(uniqueId, fileName, totalFormBytesRead, contentLength, fileList, timeToCompletion, dataRate);
            }

            // Copy the last bits into the final array and update the figures
            formData.Write(headerBytes, 0, headerBytes.Length);
            // The held-back last block was written just above. The array is the body as received,
            // which is shorter than ContentLength if reading stopped early.
            formDataBytes = formData.ToArray();
            formData.Close();
            if (formDataBytes != null) WriteDataToStream(formDataBytes, workerRequest, bindingFlags);
        }

        /// <summary>
        /// Updates the filename from the last block of the uploaded form data
        /// </summary>
        /// <param name="header">An array of bytes containing the current block of data</param>
        /// <param name="oldHeader">An array of bytes containing the most recently read block of data</param>
        /// <param name="Request">The current HttpRequest</param>
        /// <param name="safeFileNames">Whether the filenames will be made safe using the UploadHelperUtils.MakeSafeFileName function</param>
        /// <param name="fileName">A reference to the current filename, which will be updated if required</param>
        /// <param name="lastBlockString">A reference to the header text of the last block</param>
        /// <param name="lastFindLocation">A reference to the last find location</param>
        private void UpdateFileName(ref byte[] header, ref byte[] oldHeader, HttpRequest Request, bool safeFileNames, ref string fileName, ref string lastBlockString, ref int lastFindLocation, ref string[] fileList)
        {
            string thisBlockString;
            try
            {
                // One char a byte, so that a place in the string is the same place in the bytes
                thisBlockString = System.Text.Encoding.GetEncoding(28591).GetString(header);
            }
            catch
            {
                return;
            }

            // The previous block's text is prepended, so a part header split across two reads is
            // still found. lastFindLocation is an index into this joined string.
            string searchString = lastBlockString + thisBlockString;

            const string findAfter = "Content-Disposition: form-data; name=\"";
            const string findBefore = "\"";
            const string filenameSearch = "; filename=\"";
            int startSearch = 0;
            int endSearch = 0;
            int locationSearch = 0;
            do
            {
                locationSearch = searchString.IndexOf(findAfter, lastFindLocation);
                if (locationSearch == -1) break;
                locationSearch = searchString.IndexOf(findBefore, locationSearch + findAfter.Length);
                if (locationSearch == -1) break;
                locationSearch += findBefore.Length;
                // Must find filename before next name parameter
                if (searchString.IndexOf(filenameSearch, locationSearch) != locationSearch)
                {
                    // We want to start the next search from start of this DataDisposition
                    // in case it's a filename we haven't caught yet
                    lastFindLocation = locationSearch;
                }
                else
                {
                    // This is a filename...
                    startSearch = locationSearch + filenameSearch.Length;
                    // If the closing quote has not arrived yet, the search stops. lastFindLocation
                    // then clamps to 0, so the next joined string is searched from its start.
                    endSearch = searchString.IndexOf("\"", startSearch);
                    if (endSearch == -1) break;
                    // An empty filename, from a file input left blank, is not listed.
                    if (startSearch != endSearch)
                    {
                        string rawFileName = searchString.Substring(startSearch, endSearch - startSearch);
                        // The text was decoded one byte per character, so it is turned back into
                        // bytes and decoded with the request's encoding. A UTF-8 "é" is two
                        // characters here and one after this.
                        fileName = Request.ContentEncoding.GetString(System.Text.Encoding.GetEncoding(28591).GetBytes(rawFileName));
                        // startSearch counts from the joined string. Subtracting the previous
                        // block's length gives an offset into header, negative when the name began
                        // in the previous block.
                        if (safeFileNames) ReplaceFileName(rawFileName, startSearch - lastBlockString.Length, Request, ref header, ref oldHeader);
                        // Add this filename to our list
                        string[] newFileList = new string[fileList.Length + 1];
                        Array.Copy(fileList, 0, newFileList, 0, fileList.Length);
                        fileList = newFileList;
                        fileList[fileList.Length - 1] = fileName;
                    }
                    lastFindLocation = endSearch;
                }
            } while (true); // have to use some sort of loop because we don't know how many filenames there will be in a multipart form
            // This moves the position into the next joined string, where this block is the prefix.
            // A previous block of 8,192 characters and an end quote at 9,000 give 808.
            lastFindLocation = endSearch - lastBlockString.Length;
            if (lastFindLocation < 0) lastFindLocation = 0; // Can't have negative search locations, or backwards :)
            lastBlockString = thisBlockString;
        }

        /// <summary>
        /// HttpContext.WorkerRequest is not public, so it is read through reflection. Returns null
        /// when the property cannot be read.
        /// </summary>
        private HttpWorkerRequest GetWorkerRequest(HttpApplication application, BindingFlags bindingFlags)
        {
            Type applicationType = application.Context.GetType();
            try
            {
                return (HttpWorkerRequest)applicationType.GetProperty("WorkerRequest", bindingFlags).GetValue(application.Context, null);
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Hands the collected body back, so later stages read it as if it had not been consumed.
        /// </summary>
        private void WriteDataToStream(byte[] uploadedFormData, HttpWorkerRequest workerRequest, BindingFlags bindingFlags)
        {
            Type workerRequestType = workerRequest.GetType();
            while (workerRequestType != null && workerRequestType.FullName != "System.Web.Hosting.ISAPIWorkerRequest") workerRequestType = workerRequestType.BaseType;
            if (workerRequestType != null)
            {
                try
                {
                    // Both lengths are set to the buffer length and the body is marked as
                    // preloaded, so later reads come from this array. These private field names
                    // must match the framework's. Any mismatch throws and falls through to
                    // InsertEntityBody.
                    workerRequestType.GetField("_contentAvailLength", bindingFlags).SetValue(workerRequest, uploadedFormData.Length);
                    workerRequestType.GetField("_contentTotalLength", bindingFlags).SetValue(workerRequest, uploadedFormData.Length);
                    workerRequestType.GetField("_preloadedContent", bindingFlags).SetValue(workerRequest, uploadedFormData);
                    workerRequestType.GetField("_preloadedContentRead", bindingFlags).SetValue(workerRequest, 1);
                    return;
                }
                catch
                {
                }
            }
            // Any other worker request takes the body back through the request, or fails the request
            HttpContext.Current.Request.InsertEntityBody(uploadedFormData, 0, uploadedFormData.Length);
        }

        private void UpdateProgress(string uniqueId, string fileName, int bytesRead, int bytesTotal, string[] fileList, int timeToCompletion, double dataRate)
        {
            HttpApplicationState Application = HttpContext.Current.ApplicationInstance.Application;
            if (Application == null) return;
            // Truncates: 1,234 of 10,000 bytes gives 12. Completed is set only when every declared
            // byte has been read.
            int thisPercentage = (int)(100 * ((double)bytesRead / bytesTotal));
            if (thisPercentage < 0) thisPercentage = 0;
            if (thisPercentage > 100) thisPercentage = 100;
            bool completed = (bytesRead == bytesTotal);
            UploadDetails.SetStatus(uniqueId, fileName, bytesRead, bytesTotal, thisPercentage, completed, fileList, timeToCompletion, dataRate);
        }

        /// <summary>
        /// A negative offset indexes back from the end of oldHeader, for a name that began in the
        /// previous block. The replacement must keep the name's byte length so nothing after it
        /// shifts. MakeSafeFileName swaps one character for one, and code page 28591 maps one
        /// character to one byte.
        /// </summary>
        private void ReplaceFileName(string fileName, int offset, HttpRequest Request, ref byte[] header, ref byte[] oldHeader)
        {
            string fileNameSafe = UploadHelperUtils.MakeSafeFileName(fileName);
            byte[] fileNameSafeBytes = System.Text.Encoding.GetEncoding(28591).GetBytes(fileNameSafe);
            for (int i = 0; i < fileNameSafeBytes.Length; i++)
            {
                int location = offset + i;
                if (location < 0)
                {
                    oldHeader[oldHeader.Length + location] = fileNameSafeBytes[i];
                }
                else
                {
                    header[location] = fileNameSafeBytes[i];
                }
            }
        }

        /// <summary>
        /// Sets up the samples for the calculation of upload time/speed
        /// </summary>
        /// <param name="chunkSize">The size of each chunk of data</param>
        /// <param name="sampleSize">The total size of the sample</param>
        /// <param name="stats">A UploadStats object, passed out</param>
        private void InitialiseTimeSamples(int chunkSize, int sampleSize, out UploadStats[] stats)
        {
            // 32 KB over 8 KB chunks gives 4 slots. 10 KB over 8 KB rounds up to 2.
            int numberChunks = (int)Math.Ceiling((double)sampleSize / chunkSize);
            // need at least one sample
            if (numberChunks < 1) numberChunks = 1;
            stats = new UploadStats[numberChunks];
            for (int i = 0; i < numberChunks; i++)
            {
                stats[i] = new UploadStats();
                stats[i].bytesTransferred = 0;
                stats[i].transferTime = 0;
            }
        }

        /// <summary>
        /// Updates the predicted figures about upload time
        /// </summary>
        /// <param name="oldTime">A reference to the old time</param>
        /// <param name="bytesTransferredInThisPeriod">A reference to the bytes transferred in this period, if the routine is called a lot the bytes transferred can be kept</param>
        /// <param name="stats">A UploadStats array, containing our current sample</param>
        /// <param name="chunkSize">The size of each chunk of data</param>
        /// <param name="bytesRemaining">The number of bytes left to read from the webserver (this is the most inaccurate part of the algorithm)</param>
        /// <param name="location">A reference to the location of the sample we are going to overwrite</param>
        /// <param name="timeToCompletion">The updated estimate for time to completion (plucked from the ether)</param>
        /// <param name="dataRate">The updated estimate for the data rate (plucked from the ether)</param>
        private void UpdateEstimates(ref DateTime oldTime, ref int bytesTransferredInThisPeriod, ref UploadStats[] stats, int chunkSize, int bytesRemaining, ref int location, ref int timeToCompletion, ref double dataRate)
        {
            // The oldest slot, about to be overwritten, is read before InsertValue replaces it.
            double trimmingTime = stats[location].transferTime;
            int trimmingBytes = stats[location].bytesTransferred;

            // Insert the new values
            TimeSpan thisTime = DateTime.Now.Subtract(oldTime);
            double thisTimeTotal = thisTime.TotalSeconds;
            double recentDataRate = -1;
            // Intervals under 0.1 ms are not recorded. Their bytes carry into the next call, so
            // none are lost from the rate.
            if (thisTimeTotal > 0.0001)
            {
                recentDataRate = InsertValue(ref stats, thisTimeTotal, bytesTransferredInThisPeriod, ref location);
                bytesTransferredInThisPeriod = 0; // Reset the bytes read in this period
                oldTime = DateTime.Now;
            }

            // Work out the non-recent values
            double overallDataRate = -1;
            // The older rate comes from the single oldest slot. It stays -1 until the ring has
            // wrapped round.
            if (trimmingTime != 0) overallDataRate = trimmingBytes / trimmingTime;

            // Work out the estimate based on recent and ever values
            if (overallDataRate == -1) dataRate = recentDataRate;
            else if (recentDataRate == -1) dataRate = overallDataRate;
            else
            {
                // The lower of the two rates is used, so the time estimate leans long.
                dataRate = overallDataRate;
                // Cater for recent increase
                if (overallDataRate > recentDataRate) dataRate = recentDataRate;
            }
            // 500,000 bytes remaining at 50,000 bytes per second gives 10 seconds.
            if (dataRate == -1) timeToCompletion = -1;
            else timeToCompletion = (int)(bytesRemaining / dataRate);
        }

        /// <summary>
        /// Inserts a value into the stats array, overwriting the oldest entry
        /// </summary>
        /// <param name="stats">A UploadStats array, containing our current sample</param>
        /// <param name="newPeriod">The new time to be stats</param>
        /// <param name="newBytes">The new bytes to be stats</param>
        /// <param name="location">The location to be written to</param>
        /// <returns></returns>
        private double InsertValue(ref UploadStats[] stats, double newPeriod, int newBytes, ref int location)
        {
            // The average covers the slots before the new value is written, so it leaves out the
            // period just measured. It is -1 while all slots are empty.
            double totalTimes = 0;
            double totalBytes = 0;
            location++;
            if (location >= stats.Length) location = 0;
            for (int i = 0; i < stats.Length; i++)
            {
                totalTimes += stats[i].transferTime;
                totalBytes += stats[i].bytesTransferred;
            }
            stats[location].transferTime = newPeriod;
            stats[location].bytesTransferred = newBytes;
            if (totalTimes != 0) return totalBytes / totalTimes;
            else return -1;
        }

        /// <summary>
        /// Performs the registration
        /// </summary>
        /// <param name="urlHostName"></param>
        /// <param name="machineName"></param>
        /// <param name="REG_DIVERSIFIER_UPLOADER"></param>
        /// <returns></returns>
        private bool CheckRegistrationKeys(string urlHostName, string machineName, ulong REG_DIVERSIFIER_UPLOADER)
        {
            // A key counts only if format, host or machine, date and code all pass. The first
            // match ends the search.
            System.Collections.Specialized.NameValueCollection regCodes = UploadHelperUtils.GetRegKeys();
            if (regCodes == null) return false;
            bool result = false;
            for (int i = 0; i < regCodes.Count; i++)
            {
                string key = regCodes.Keys[i];
                string value;
                try
                {
                    // Entries without a readable value are skipped.
                    value = regCodes.GetValues(i)[0];
                }
                catch
                {
                    continue;
                }

                // split the key
                string[] valueSplit = key.Split(new Char[] { ';' });
                // Keys are "format;data;date". Any other number of parts is ignored.
                if (valueSplit.Length == 3)
                {
                    string keyFormat = valueSplit[0].ToLower();
                    string keyData = valueSplit[1].ToLower();
                    string keyDate = valueSplit[2].ToLower();

                    // clean any /s off the host names
                    while (keyData.Length > 0 && (keyData.Substring(keyData.Length - 1, 1) == "." || keyData.Substring(keyData.Length - 1, 1) == "/")) keyData = keyData.Substring(0, keyData.Length - 1);

                    // Check the data
                    switch (keyFormat)
                    {
                        case "hosturl":
                            if (!DomainMatch(urlHostName, keyData)) continue;
                            break;
                        case "machine":
                            if (keyData.ToLower() != machineName.ToLower()) continue;
                            break;
                        case "domain":
                            if (!DomainMatch(urlHostName, keyData)) continue;
                            break;
                        default:
                            continue;
                    }

                    // Check the date
                    if (keyDate != "")
                    {
                        try
                        {
                            if (DateTime.Parse(keyDate).CompareTo(DateTime.Now) < 0) continue;
                        }
                        catch
                        {
                            continue;
                        }
                    }
                    ulong regHash;
                    ulong regCode;
                    ulong regCode2;
                    // The whole key string, not only its host part, feeds the hash.
                    RegistrationValidator registrationMachine = new RegistrationValidator(key);

                    if (!registrationMachine.ParseRegistrationCode(value, out regCode, out regCode2)) continue;

                    regHash = registrationMachine.ComputeDiversifiedHash(REG_DIVERSIFIER_UPLOADER);
                    if (!registrationMachine.VerifyRegistrationHash(regHash, regCode, regCode2)) continue;

                    // if we've got to here it means everything was ok!
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines whether the domains match
        /// </summary>
        /// <param name="domain">The domain to search against</param>
        /// <param name="registeredDomain">The registered domain to search with (could include *s)</param>
        /// <returns></returns>
        private bool DomainMatch(string domain, string registeredDomain)
        {
            if (registeredDomain.Length > 0)
            {
                // A leading "*" matches any host ending with the rest: "*.b.c" matches "a.b.c" but
                // not "b.c". An empty registered domain never matches.
                if (registeredDomain.Substring(0, 1) == "*")
                {
                    string searchDomain = registeredDomain.Substring(1, registeredDomain.Length - 1);
                    int location = domain.IndexOf(searchDomain);
                    if (location != -1 && location == domain.Length - searchDomain.Length) return true;
                }
                else if (domain == registeredDomain) return true;
            }
            return false;
        }
    }
}
namespace LIT.UploadBar
{
    /// <summary>
    /// Holds the whole key string, whatever its field name suggests.
    /// </summary>
    internal class RegistrationValidator
    {
        /// <summary>
        /// The host name of the web server that this application will run on
        /// </summary>
        private string hostName;

        /// <summary>
        /// Standard constructor for RegistrationValidator
        /// </summary>
        /// <param name="registrationKey">The string to provide to the constructor</param>
        internal RegistrationValidator(string registrationKey)
        {
            hostName = registrationKey;
        }

        /// <summary>
        /// Checks the registration code
        /// </summary>
        /// <param name="regHash">The hash of the registration code</param>
        /// <param name="regCode">The registration code</param>
        /// <param name="regCode2">An additional component of the registration code</param>
        /// <returns></returns>
        internal bool VerifyRegistrationHash(ulong regHash, ulong regCode, ulong regCode2)
        {
            ulong p = 2783469817;	// The first modulus
            ulong MAXITER = 65537;  // Number of times we do the modular computation
            ulong regCodeTrial;
            ulong regCodeTrial2 = regCode2;
            // Every factor stays below 2^32, so each product fits in a ulong before the modulus.
            for (regCodeTrial = 1; regCodeTrial < MAXITER; regCodeTrial++)
                regCodeTrial2 = regCodeTrial2 * regCode2 % p;

            p = 2520073837;	// The second modulus
            for (regCodeTrial = 1; regCodeTrial < MAXITER; regCodeTrial++) regCodeTrial2 = regCodeTrial2 * regCode % p;

            if (regHash == regCodeTrial2) return true;
            return false;
        }

        /// <summary>
        /// Computes the diversified hash of the registration key
        /// </summary>
        /// <param name="appDiversifier">The registration diversifier</param>
        /// <returns></returns>
        internal ulong ComputeDiversifiedHash(ulong appDiversifier)
        {
            ulong result = appDiversifier;
            int sourceLength = hostName.Length;
            for (int i = 0; i < sourceLength; i++)
            {
                ulong lengthThingy = this.hostName.ToCharArray()[i];
                result += ((result & 0xff0) >> 4) * lengthThingy * lengthThingy * lengthThingy * lengthThingy +
                ((result & 0xff000) >> 12) * lengthThingy * lengthThingy * (lengthThingy - 1) +
                lengthThingy;
                // Masking after each character keeps the running value within 31 bits, so the
                // products stay within a ulong.
                result &= (ulong)0x7FFFFFFF; // KISS
            }
            return result;
        }

        /// <summary>
        /// Checks the registration code
        /// </summary>
        /// <param name="regCodeString">The c0de to be checked</param>
        /// <param name="regCode">The registration code returned</param>
        /// <param name="regCode2">A further component of the registration code</param>
        /// <returns></returns>
        internal bool ParseRegistrationCode(string regCodeString, out ulong regCode, out ulong regCode2)
        {
            regCode = 0;
            regCode2 = 0;

            // Fetch valid numbers
            string dpcString = "0123456789abcdefABCDEF";
            string dc = "";
            int i;
            // Characters that are not hex digits, such as dashes, are dropped, so grouping in the
            // code does not matter.
            for (i = 0; i < regCodeString.Length; i++) if (dpcString.IndexOf(regCodeString.Substring(i, 1)) != -1) dc += regCodeString.Substring(i, 1);

            // Create our array
            if (dc.Length != 20) return false;
            ulong[] regCodeBytes = new ulong[10];
            for (i = 0; i < dc.Length; i += 2) regCodeBytes[i / 2] = ulong.Parse(dc.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

            // Check checksums
            if (regCodeBytes[0] != 5) return false;  // Version, give up on unknown versions
            ulong runningsum = 0;
            for (i = 0; i < 9; i++) runningsum += regCodeBytes[i] & 255;
            // The last byte must equal the low 8 bits of the sum of the first nine.
            if ((runningsum & 255) != regCodeBytes[9]) return false;

            // Build up our numbers
            regCode = regCodeBytes[4];
            regCode <<= 8;
            regCode |= regCodeBytes[3];
            regCode <<= 8;
            regCode |= regCodeBytes[2];
            regCode <<= 8;
            regCode |= regCodeBytes[1];

            regCode2 = regCodeBytes[8];
            regCode2 <<= 8;
            regCode2 |= regCodeBytes[7];
            regCode2 <<= 8;
            regCode2 |= regCodeBytes[6];
            regCode2 <<= 8;
            regCode2 |= regCodeBytes[5];

            return true;
        }

    }
}
