/*
 * Checks the 001_StyledUploadBar site: a four-field upload that saves both posted files, and a
 * status page that renders the name, the bar and the byte labels itself. That page reloads every
 * second, or closes its window when no UploadID is given.
 */
using System;
using Xunit;

namespace LIT.UploadBar.Tests
{
    public class StyledUploadBarTests : IClassFixture<StyledSite>
    {
        readonly StyledSite site;
        public StyledUploadBarTests(StyledSite site) { this.site = site; }

        [Fact]
        public void UploadOfTwoFilesListsTheFieldsAndSavesBoth()
        {
            site.AssertUploadOfTwoInFour("default.aspx");
        }

        [Fact]
        public void StatusShowsTheNameTheBarAndTheBytesAndReloads()
        {
            string id;
            string page = site.StatusAfterUpload("default.aspx", 4, "UploadProgressBar.aspx", out id);
            // Right after the upload the page shows the NotRegistered text as the name, a single
            // full-width cell at 0%, and 0B of 1B.
            Assert.Contains("<span id=\"lblFileName\">&lt;" + Site.NotRegistered + "&gt;</span>", page);
            Assert.Contains("<table cellpadding=\"0\" cellspacing=\"0\" class=\"progressBarTable\"><tr><td align=\"center\" class=\"progressBarFillerCell\" width=\"100%\">0%</td>", page);
            Assert.Contains("<span id=\"lblBytesRead\">0B</span>", page);
            Assert.Contains("<span id=\"lblBytesTotal\">1B</span>", page);
            Assert.Contains("setTimeout(\"document.location.href = 'UploadProgressBar.aspx?UploadID=" + id + "';\",1000);", page);
        }

        [Fact]
        public void StatusWithoutAnIdOnlyClosesTheWindow()
        {
            string page = site.Get("UploadProgressBar.aspx");
            Assert.Contains("window.close();", page);
            Assert.DoesNotContain("setTimeout", page);
            // Without an UploadID no bar table is rendered at all.
            Assert.DoesNotContain("progressBarTable\"", page);
        }
    }
}
