/*
 * Exercises the 004_SimpleUploadBar site, which has one file field. Its status page shows plain
 * numbers without unit suffixes, reloads itself every second while it has an UploadID, and closes
 * its window without one.
 */
using System;
using System.IO;
using Xunit;

namespace LIT.UploadBar.Tests
{
    public class SimpleUploadBarTests : IClassFixture<SimpleSite>
    {
        readonly SimpleSite site;
        public SimpleUploadBarTests(SimpleSite site) { this.site = site; }

        [Fact]
        public void UploadSavesTheFileAndSaysSo()
        {
            // 20000 random bytes under a unique temp name, so Saved can compare the stored copy
            // byte for byte.
            string file = Site.NewFile(20000);
            string response = site.Upload("default.aspx", Guid.NewGuid().ToString(), file);
            Assert.Contains("File uploaded: " + Path.GetFileName(file), response);
            Assert.Contains("Saved file into the " + Site.UploadFolder + " directory", response);
            Assert.True(Site.Saved(file));
        }

        [Fact]
        public void UploadWithTheFieldEmptySavesNothingAndShowsNoException()
        {
            // A null path posts the field with an empty file name and no bytes, as a browser does
            // for an untouched input. The page still answers with its message but saves nothing.
            string response = site.Upload("default.aspx", Guid.NewGuid().ToString(), (string)null);
            Assert.Contains("File uploaded: ", response);
            Assert.DoesNotContain("Saved file", response);
            Assert.DoesNotContain("Exception", response);
        }

        [Fact]
        public void StatusShowsTheModulesFiguresAndReloads()
        {
            string id;
            // There is only one field here, so the 1000-byte file fills the form's only input.
            string page = site.StatusAfterUpload("default.aspx", 1, "UploadProgressBar.aspx", out id);
            Assert.Contains("<span id=\"lblFileName\">" + Site.NotRegistered + "</span>", page);
            Assert.Contains("<span id=\"lblBytesRead\">0</span>", page);
            Assert.Contains("<span id=\"lblBytesTotal\">1</span>", page);
            Assert.Contains("<span id=\"lblPercentage\">0</span>", page);
            Assert.Contains("setTimeout(\"document.location.href = 'UploadProgressBar.aspx?UploadID=" + id + "';\",1000);", page);
        }

        [Fact]
        public void StatusWithoutAnIdOnlyClosesTheWindow()
        {
            string page = site.Get("UploadProgressBar.aspx");
            Assert.Contains("window.close();", page);
            Assert.DoesNotContain("setTimeout", page);
        }

        [Fact]
        public void StatusOfAnUnknownIdShowsUnknownAndKeepsReloading()
        {
            // Unlike the 002 site's 'No file detected', this page treats an unknown id as pending
            // and keeps polling it.
            string page = site.Get("UploadProgressBar.aspx?UploadID=no-such-upload");
            Assert.Contains("<span id=\"lblFileName\">unknown</span>", page);
            Assert.Contains("setTimeout(\"document.location.href = 'UploadProgressBar.aspx?UploadID=no-such-upload';\",1000);", page);
        }
    }
}
