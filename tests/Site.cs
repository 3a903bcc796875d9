using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace LIT.UploadBar.Tests
{
    /// <summary>
    /// Starts one site with run.sh on a loopback port, waits until its first page answers, and
    /// stops it (SIGTERM to run.sh, which stops both servers) when the test class is done.
    /// </summary>
    public abstract class Site : IDisposable
    {
        public static readonly string UploadFolder = Path.Combine(Path.GetTempPath(), "LITUploadExample");
        public const string NotRegistered = "The software is not registered127.0.0.1";
        public readonly string Url;
        readonly HttpClient client = new HttpClient();
        readonly Process server;

        protected Site(string site, int port, string firstPage)
        {
            Url = "http://127.0.0.1:" + port + "/";
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "run.sh"))) root = Path.GetDirectoryName(root);
            server = Process.Start(new ProcessStartInfo("bash", "run.sh " + site + " " + port)
            {
                WorkingDirectory = root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            server.OutputDataReceived += delegate { };
            server.ErrorDataReceived += delegate { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            for (DateTime end = DateTime.Now.AddMinutes(2); ; Thread.Sleep(500))
            {
                try
                {
                    if (client.GetAsync(Url + firstPage).Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException) { }
                if (server.HasExited || DateTime.Now > end)
                {
                    Dispose();
                    throw new Exception(site + " did not answer on port " + port);
                }
            }
        }

        public string Get(string page)
        {
            return client.GetStringAsync(Url + page).Result;
        }

        /// <summary>
        /// Posts the upload form of the page as a browser does when btnUpload is clicked: every file
        /// field (file1, file2, ...), an empty one (null) with filename="", to page?UploadID=uploadId.
        /// </summary>
        public string Upload(string page, string uploadId, params string[] files)
        {
            string form = Get(page);
            MultipartFormDataContent content = new MultipartFormDataContent();
            AddPart(content, "__EVENTTARGET", null, "btnUpload");
            AddPart(content, "__VIEWSTATE", null, Hidden(form, "__VIEWSTATE"));
            AddPart(content, "__EVENTVALIDATION", null, Hidden(form, "__EVENTVALIDATION"));
            for (int i = 0; i < files.Length; i++)
            {
                byte[] bytes = files[i] == null ? new byte[0] : File.ReadAllBytes(files[i]);
                AddPart(content, "file" + (i + 1), files[i] == null ? "" : Path.GetFileName(files[i]), bytes);
            }
            HttpResponseMessage response = client.PostAsync(Url + page + "?UploadID=" + uploadId, content).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Posts a file in the first of the upload page's fields with a new id, then gets the status page for that id.</summary>
        public string StatusAfterUpload(string uploadPage, int fields, string statusPage, out string id)
        {
            string[] files = new string[fields];
            files[0] = NewFile(1000);
            id = Guid.NewGuid().ToString();
            Upload(uploadPage, id, files);
            return Get(statusPage + "?UploadID=" + id);
        }

        static void AddPart(MultipartFormDataContent content, string name, string fileName, object value)
        {
            HttpContent part = value is string ? (HttpContent)new StringContent((string)value) : new ByteArrayContent((byte[])value);
            part.Headers.Clear();
            part.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"" + name + "\"" };
            if (fileName != null)
            {
                part.Headers.ContentDisposition.FileName = "\"" + fileName + "\"";
                part.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }
            content.Add(part);
        }

        static string Hidden(string form, string name)
        {
            return Regex.Match(form, "id=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>A file of random bytes with a name of its own, to be uploaded.</summary>
        public static string NewFile(int size)
        {
            string path = Path.Combine(Path.GetTempPath(), "upload-" + Guid.NewGuid() + ".bin");
            byte[] bytes = new byte[size];
            new Random().NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>Whether the file was saved into the temp folder's LITUploadExample directory with its bytes.</summary>
        public static bool Saved(string file)
        {
            string saved = Path.Combine(UploadFolder, Path.GetFileName(file));
            return File.Exists(saved) && Convert.ToBase64String(File.ReadAllBytes(saved)) == Convert.ToBase64String(File.ReadAllBytes(file));
        }

        /// <summary>
        /// Posts files in the first and third of the page's four fields: txtResults lists each field's
        /// file name between asterisks, and both files are saved with their bytes.
        /// </summary>
        public void AssertUploadOfTwoInFour(string page)
        {
            string first = NewFile(5000), third = NewFile(300000);
            string response = Upload(page, Guid.NewGuid().ToString(), first, null, third, null);
            Assert.Contains("file field 1 - *" + Path.GetFileName(first) + "*", response);
            Assert.Contains("file field 2 - **", response);
            Assert.Contains("file field 3 - *" + Path.GetFileName(third) + "*", response);
            Assert.Contains("file field 4 - **", response);
            Assert.Contains("Saved file(s) into the " + UploadFolder + " directory</textarea>", response);
            Assert.True(Saved(first) && Saved(third));
        }

        public void Dispose()
        {
            if (!server.HasExited)
            {
                Process.Start("kill", server.Id.ToString()).WaitForExit();
                server.WaitForExit(20000);
            }
        }
    }

    public class StyledSite : Site { public StyledSite() : base("001_StyledUploadBar", 18081, "default.aspx") { } }
    public class InlineUpload2Site : Site { public InlineUpload2Site() : base("002_InlineUpload2", 18082, "UploadFiles.aspx") { } }
    public class InlineUploadBarSite : Site { public InlineUploadBarSite() : base("003_InlineUploadBar", 18083, "UploadSubmission.aspx") { } }
    public class SimpleSite : Site { public SimpleSite() : base("004_SimpleUploadBar", 18084, "default.aspx") { } }
}
