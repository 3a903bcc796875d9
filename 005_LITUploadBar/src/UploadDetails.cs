using System;
using System.Threading;
using System.Collections;

namespace LIT.UploadBar
{
    /// <summary>
    /// The UploadDetails class provides a static class for storing/retrieving upload progress for uploads.
    /// </summary>
    public class UploadDetails
    {
        /// <summary>
        /// Per-upload record. Its own mutex guards the fields, so a status poll never reads a
        /// half-written update.
        /// </summary>
        private class UploadData
        {
            public string uploadId;
            public int bytesTotal;
            public int bytesRead;
            public string sourceFileName;
            public int percentage;
            public string[] filesUploadedToDate;
            /// <summary>
            /// Set on every SetStatus call. ClearOldUploadDetails drops records whose lastUpdate is
            /// older than statusLifeHours.
            /// </summary>
            public DateTime lastUpdate;
            public Mutex mutex;
            public bool completed;
            public int timeToCompletion;
            public double dataRate;
        }
        /// <summary>
        /// A Hashtable containing the upload ids and the upload data
        /// </summary>
        private static Hashtable allUploads;
        /// <summary>
        /// The mutex to control threadsafe access to allUploads
        /// </summary>
        private static Mutex allUploadsMutex;

        /// <summary>
        /// A static initialising function
        /// </summary>
        static UploadDetails()
        {
            allUploads = new Hashtable();
            allUploadsMutex = new Mutex();
        }

        /// <summary>
        /// Clears the old upload details from memory after a period of time set in the statusLifeHours key of Web.config
        /// </summary>
        public static void ClearOldUploadDetails()
        {
            // Falls back to 24 hours when the setting is missing or not an integer.
            int hoursToExpiry = UploadHelperUtils.GetConfig("statusLifeHours", "optional", 24);

            // First, see if we need to clear old status data
            if (!allUploadsMutex.WaitOne(5000, false)) return;
            // Ids are collected first and removed after the loop, because removing from a
            // Hashtable while enumerating its Values throws InvalidOperationException.
            Hashtable removeUploads = new Hashtable();
            foreach (UploadData thisUpload in allUploads.Values)
            {
                // With 24 hours, a record last updated 25 hours ago sorts before now minus 24h and
                // is removed. Ids are unique keys of allUploads, so Add never meets a duplicate.
                if (thisUpload.lastUpdate.CompareTo(DateTime.Now.AddHours(-hoursToExpiry)) < 0) removeUploads.Add(thisUpload.uploadId, thisUpload.uploadId);
            }
            foreach (string removeItem in removeUploads.Values) allUploads.Remove(removeItem);
            allUploadsMutex.ReleaseMutex();
        }

        /// <summary>
        /// Clears the progress for a specific upload id
        /// </summary>
        /// <param name="uniqueId">The upload id, generally specified in the upload_id query parameter on the upload url</param>
        public static void ClearProgress(string uniqueId)
        {
            // If the global lock is not obtained within 5 seconds, the entry stays and the caller
            // is not told.
            if (!allUploadsMutex.WaitOne(5000, false)) return;
            allUploads.Remove(uniqueId);
            allUploadsMutex.ReleaseMutex();
        }

        /// <summary>
        /// Retrieves the status of an upload with a specified upload id
        /// </summary>
        /// <param name="uniqueId">The upload id, genrally specified in the upload_id query parameter on the upload url</param>
        /// <param name="sourceFileName">The name of the file currently uploading</param>
        /// <param name="bytesRead">The number of bytes read so far</param>
        /// <param name="bytesTotal">The total number of bytes in the upload form</param>
        /// <param name="percentage">The current percentage completed (bytesRead / bytesTotal as a whole number)</param>
        /// <param name="completed">Whether the upload has completed</param>
        /// <param name="fileList">The files that have been upload to the time of the last notify() call by the uploader</param>
        /// <param name="timeToCompletion">The seconds remaining until the upload will complete (or -1 if not known)</param>
        /// <param name="dataRate">The data rate at which the upload is taking place (or -1 if not known)</param>
        /// <returns></returns>
        public static bool GetStatus(string uniqueId, ref string sourceFileName, ref int bytesRead, ref int bytesTotal, ref int percentage, ref bool completed, ref string[] fileList, ref int timeToCompletion, ref double dataRate)
        {
            // Every output is reset first, so a false return still leaves defined values: null
            // name and list, zero counts, -1 for unknown rate and time.
            sourceFileName = null;
            fileList = null;
            bytesRead = bytesTotal = percentage = 0;
            dataRate = -1;
            timeToCompletion = -1;
            completed = false;
            UploadData currentUploadData;

            currentUploadData = (UploadData)allUploads[uniqueId];
            if (currentUploadData == null) return false;

            // Timing out on the record's lock is reported the same way as an unknown id.
            if (!currentUploadData.mutex.WaitOne(5000, false)) return false;
            sourceFileName = currentUploadData.sourceFileName;
            bytesRead = currentUploadData.bytesRead;
            bytesTotal = currentUploadData.bytesTotal;
            percentage = currentUploadData.percentage;
            // The array reference is handed out as stored, not copied.
            fileList = currentUploadData.filesUploadedToDate;
            completed = currentUploadData.completed;
            timeToCompletion = currentUploadData.timeToCompletion;
            dataRate = currentUploadData.dataRate;
            currentUploadData.mutex.ReleaseMutex();
            return true;
        }

        /// <summary>
        /// Sets the status of a specified upload
        /// </summary>
        /// <param name="uniqueId">The upload id, genrally specified in the upload_id query parameter on the upload url</param>
        /// <param name="sourceFileName">The name of the file currently uploading</param>
        /// <param name="bytesRead">The number of bytes read so far</param>
        /// <param name="bytesTotal">The total number of bytes in the upload form</param>
        /// <param name="percentage">The current percentage completed (bytesRead / bytesTotal as a whole number)</param>
        /// <param name="completed">Whether the upload has completed</param>
        /// <param name="fileList">The files that have been upload to the time of the last notify() call by the uploader</param>
        /// <param name="timeToCompletion">The seconds remaining until the upload will complete (or -1 if not known)</param>
        /// <param name="dataRate">The data rate at which the upload is taking place (or -1 if not known)</param>
        /// <returns></returns>
        internal static bool SetStatus(string uniqueId, string sourceFileName, int bytesRead, int bytesTotal, int percentage, bool completed, string[] fileList, int timeToCompletion, double dataRate)
        {
            // A new record is filled in under its own mutex before it is published below, so
            // readers never find an entry with default fields.
            UploadData currentUploadData = (UploadData)allUploads[uniqueId];
            bool newUpload = false;
            if (currentUploadData == null)
            {
                currentUploadData = new UploadData();
                currentUploadData.mutex = new Mutex();
                currentUploadData.uploadId = uniqueId;
                newUpload = true;
            }
            if (!currentUploadData.mutex.WaitOne(5000, false)) return false;
            currentUploadData.sourceFileName = sourceFileName;
            currentUploadData.bytesRead = bytesRead;
            currentUploadData.bytesTotal = bytesTotal;
            currentUploadData.percentage = percentage;
            currentUploadData.filesUploadedToDate = fileList;
            currentUploadData.lastUpdate = DateTime.Now;
            currentUploadData.completed = completed;
            currentUploadData.timeToCompletion = timeToCompletion;
            currentUploadData.dataRate = dataRate;
            currentUploadData.mutex.ReleaseMutex();
            // Only a new record needs the global lock. Later calls change fields of the record
            // already in the table.
            if (newUpload)
            {
                // On timeout the record is not published and false is returned. The next call
                // starts a new record.
                if (!allUploadsMutex.WaitOne(5000, false)) return false;
                allUploads[uniqueId] = currentUploadData;
                allUploadsMutex.ReleaseMutex();
            }
            return true;
        }
    }
}
