/*
 * Checks the 003_InlineUploadBar site, whose status page renders the progress figures as HTML
 * labels and a bar table itself and only tells the parent window to show or hide the progress
 * panel. One site instance serves every test here through the class fixture.
 */
using System;
using Xunit;

namespace LIT.UploadBar.Tests
{
    public class InlineUploadBarTests : IClassFixture<InlineUploadBarSite>
    {
        readonly InlineUploadBarSite site;
        public InlineUploadBarTests(InlineUploadBarSite site) { this.site = site; }

        [Fact]
        public void UploadOfTwoFilesListsTheFieldsAndSavesBoth()
        {
            site.AssertUploadOfTwoInFour("UploadSubmission.aspx");
        }

        [Fact]
        public void StatusShowsThePanelTheBarTheFiguresAndReloads()
        {
            string id;
            string page = site.StatusAfterUpload("UploadSubmission.aspx", 4, "UploadProgressBar.aspx", out id);
            Assert.Contains("parent.showProgressPanel(true);", page);
            // The name label holds the NotRegistered text HTML-escaped between angle brackets, and
            // the bar is the single full-width cell built at 0%.
            Assert.Contains("<span id=\"lblFileName\">&lt;" + Site.NotRegistered + "&gt;</span>", page);
            Assert.Contains("class=\"progressBarTable\"><tr><td align=\"center\" class=\"progressBarFillerCell\" width=\"100%\">0%</td>", page);
            Assert.Contains("<span id=\"lblBytesRead\">0B</span> of <span id=\"lblBytesTotal\">1B</span>", page);
            Assert.Contains("<span id=\"lblDataRate\">unknown</span>/s, <span id=\"lblTimeRemaining\">unknown</span>", page);
            Assert.Contains("setTimeout(\"document.location.href = 'UploadProgressBar.aspx?UploadID=" + id + "' + (toggleList ? '&ToggleList=true' : '');\",1000);", page);
        }

        [Fact]
        public void StatusWithoutAnIdOnlyHidesThePanel()
        {
            string page = site.Get("UploadProgressBar.aspx");
            Assert.Contains("parent.showProgressPanel(false);", page);
            // With no UploadID the page hides the panel and renders neither a bar nor a reload, so
            // polling stops.
            Assert.DoesNotContain("showProgressPanel(true)", page);
            Assert.DoesNotContain("setTimeout", page);
            Assert.DoesNotContain("progressBarTable\"", page);
        }
    }
}
