/*
 * Runs the 002_InlineUpload2 site's upload and status pages through one shared InlineUpload2Site
 * fixture. It checks the script the status page writes for its parent window: which panel it
 * shows, the figures it passes to UpdateProgressBar, and whether it schedules its own reload.
 */
using System;
using Xunit;

namespace LIT.UploadBar.Tests
{
    public class InlineUpload2Tests : IClassFixture<InlineUpload2Site>
    {
        readonly InlineUpload2Site site;
        public InlineUpload2Tests(InlineUpload2Site site) { this.site = site; }

        [Fact]
        public void UploadOfTwoFilesListsTheFieldsAndSavesBoth()
        {
            site.AssertUploadOfTwoInFour("UploadFiles.aspx");
        }

        [Fact]
        public void StatusSendsTheFiguresToThePageAndReloads()
        {
            string id;
            // Four fields match the upload page's form; one 1000-byte file goes in the first field
            // under a fresh id.
            string page = site.StatusAfterUpload("UploadFiles.aspx", 4, "UploadProgressBarTxn.aspx", out id);
            Assert.Contains("parent.DisplayPanel('panelProgress');", page);
            Assert.Contains("parent.UpdateProgressBar('" + Site.NotRegistered + "', '', '0', 'unknown', 'unknown', '0B', '1B');", page);
            // The reload keeps the same UploadID and adds ToggleList only when the page's
            // toggleList variable is true.
            Assert.Contains("setTimeout(\"document.location.href = 'UploadProgressBarTxn.aspx?UploadID=" + id + "' + (toggleList ? '&ToggleList=true' : '');\",1000);", page);
        }

        [Fact]
        public void StatusWithoutAnIdShowsTheFormPanelAndStops()
        {
            string page = site.Get("UploadProgressBarTxn.aspx");
            Assert.Contains("parent.DisplayPanel('panelForm');", page);
            Assert.DoesNotContain("UpdateProgressBar", page);
            Assert.DoesNotContain("setTimeout", page);
        }

        [Fact]
        public void StatusOfAnUnknownIdReportsNoFileDetected()
        {
            string page = site.Get("UploadProgressBarTxn.aspx?UploadID=no-such-upload");
            Assert.Contains("parent.UpdateProgressBar('No file detected', '', '0', 'unknown', 'unknown', '0B', '0B');", page);
        }
    }
}
