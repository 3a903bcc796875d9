/*
 * Unit tests of the helper library that need no running site: byte formatting, the progress-bar
 * table and the status lookup.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Xunit;

namespace LIT.UploadBar.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Binary units, so 4 * KB is 4096 bytes.
        /// </summary>
        const long KB = 1024, MB = KB * KB, GB = MB * KB, TB = GB * KB;

        /// <summary>
        /// Each unit is kept until the value reaches four of the next one, so 4095 bytes stays
        /// "4,095B" and 4096 becomes "4KB". Negative input loses its sign, and TB is the largest
        /// unit.
        /// </summary>
        [Theory]
        [InlineData(0, "0B")]
        [InlineData(-700, "700B")]
        [InlineData(4 * KB - 1, "4,095B")]
        [InlineData(4 * KB, "4KB")]
        [InlineData(4 * MB - 1, "4,095KB")]
        [InlineData(4 * MB, "4MB")]
        [InlineData(4 * GB - 1, "4,095MB")]
        [InlineData(4 * GB, "4GB")]
        [InlineData(4 * TB - 1, "4,095GB")]
        [InlineData(123456 * TB, "123,456TB")]
        [InlineData(1234567 * TB, "1,234,567TB")]
        public void FormatBytesStepsUpAtFourOfEachUnitWithThousandsCommas(long bytes, string expected)
        {
            Assert.Equal(expected, UploadHelperUtils.FormatBytes(bytes));
        }

        /// <summary>
        /// Flattens the first row of the bar into "class width text|" for each cell; a middle cell
        /// with no width leaves two spaces.
        /// </summary>
        static string Cells(int percentage)
        {
            HtmlTable table = UploadHelperUtils.BuildProgressBar(percentage, "empty", "filled", "bar");
            Assert.Equal("bar", table.Attributes["class"]);
            string cells = "";
            foreach (HtmlTableCell cell in table.Rows[0].Cells)
                cells += cell.Attributes["class"] + " " + cell.Width + " " + ((LiteralControl)cell.Controls[0]).Text + "|";
            return cells;
        }

        [Fact]
        public void ProgressBarIsOneEmptyCellAtZeroAndThreeCellsAboveIt()
        {
            Assert.Equal("empty 100% 0%|", Cells(0));
            // Both side cells take the same width, 30% at 30 and 20% at 80. The middle cell, which
            // carries the text, is empty at 30 and filled at 80.
            Assert.Equal("filled 30% &nbsp;|empty  30%|empty 30% &nbsp;|", Cells(30));
            Assert.Equal("filled 20% &nbsp;|filled  80%|empty 20% &nbsp;|", Cells(80));
        }

        [Fact]
        public void ProgressBarClampsPercentagesOutsideZeroToHundred()
        {
            Assert.Equal(Cells(0), Cells(-5));
            // 150 is treated as 100, giving zero-width side cells around a filled middle.
            Assert.Equal("filled 0% &nbsp;|filled  100%|empty 0% &nbsp;|", Cells(150));
        }

        [Fact]
        public void GetStatusAnswersFalseForAnIdThatHasNoStatus()
        {
            string fileName = null;
            string[] files = null;
            int read = 0, total = 0, percentage = 0, seconds = 0;
            double rate = 0;
            bool completed = false;
            Assert.False(UploadDetails.GetStatus("no-such-upload", ref fileName, ref read, ref total, ref percentage, ref completed, ref files, ref seconds, ref rate));
        }
    }
}
