/*
 * Two upgraders added to a list are laid out one under the other, separated by their margins, and
 * stretched to the list's width. Once the list is made too short to show both, each one narrows by
 * the width of the vertical scroll bar.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace PerfectCamUtilityUpgrader.Tests
{
    public class ListTests
    {
        [Fact]
        public void ListStacksUpgradersAndNarrowsThemForTheScrollBar()
        {
            // Points the upgraders at a random folder that is never created.
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            var list = new PerfectCamUtilityUpgraderList { Size = new Size(400, 1000) };
            PerfectCamUtilityUpgrader first, second;
            using (new MessageBoxCloser())
            {
                first = new PerfectCamUtilityUpgrader(new Uri(UpgradeTests.Setup), Path.GetTempPath());
                second = new PerfectCamUtilityUpgrader(new Uri(UpgradeTests.Setup), Path.GetTempPath());
            }

            list.Add(first);
            list.Add(second);

            // The expected width is the display area less the control's left and right margins:
            // with a 394-wide area and 3-pixel margins, that is 388.
            int width = list.DisplayRectangle.Width - first.Margin.Horizontal;
            Assert.Equal(new Point(first.Margin.Left, first.Margin.Top), first.Location);
            Assert.Equal(first.Bottom + first.Margin.Bottom + second.Margin.Top, second.Top);
            Assert.Equal(width, first.Width);
            Assert.Equal(width, second.Width);

            // At one item's height the second item overflows, so a vertical scroll bar appears and
            // takes width from both items.
            list.Height = first.Height;

            Assert.Equal(width - SystemInformation.VerticalScrollBarWidth, first.Width);
            Assert.Equal(width - SystemInformation.VerticalScrollBarWidth, second.Width);
        }
    }
}
