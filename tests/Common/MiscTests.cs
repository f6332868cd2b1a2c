/*
 * Tests three helpers of the common library: stretching a bitmap into a new one, formatting a date
 * as year and month together with matching file names against the filter extension list, and a
 * logger wrapper that writes through log4net. The test classes do not depend on each other. Only
 * the logging test changes global state, the log4net configuration, and it resets that state in a
 * finally block so that later tests see the default again.
 */
using System;
using System.Drawing;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Teltario.Common;
using Xunit;

namespace Tests.Common
{
    public class BitmapExtensionTests
    {
        [Fact]
        public void ResizeStretchesIntoANewBitmap()
        {
            using (var source = new Bitmap(20, 10))
            {
                using (var g = Graphics.FromImage(source))
                {
                    g.Clear(Color.Red);
                    // The left half is red and the right half is blue, so after stretching to 40
                    // wide the sample at x = 5 lands in the red half and the sample at x = 35
                    // lands in the blue half.
                    g.FillRectangle(Brushes.Blue, 10, 0, 10, 10);
                }
                using (var thumb = source.Resize(40, 30))
                using (var byDefault = source.Resize())
                {
                    Assert.Equal(new Size(40, 30), thumb.Size);
                    // Here the call without arguments turns the 20 x 10 source into 120 x 90.
                    Assert.Equal(new Size(120, 90), byDefault.Size);
                    // The source keeps its size, which shows that Resize returns a new bitmap and
                    // leaves the original untouched.
                    Assert.Equal(new Size(20, 10), source.Size);
                    Color left = thumb.GetPixel(5, 15), right = thumb.GetPixel(35, 15);
                    Assert.True(left.R > 200 && left.B < 50, left.ToString());
                    Assert.True(right.B > 200 && right.R < 50, right.ToString());
                }
            }
        }
    }

    public class StringAndDateExtensionTests
    {
        [Fact]
        public void YearAndMonth()
        {
            // The year is padded with zeros to four digits, so year 987 prints as 0987.
            Assert.Equal("0987-03", new DateTime(987, 3, 9).YearAndMonth());
        }

        [Theory]
        [InlineData("C:/images/IR_0001.JPG", true)]
        [InlineData("clip.mp4.txt", false)]
        public void EndsWithAnyFilterExtension(string name, bool expected)
        {
            Assert.Equal(expected, name.EndsWith(Constants.FILTER_EXTENSIONS));
        }
    }

    public class LogFactoryTests
    {
        [Fact]
        public void LoggerWritesThroughConfiguredAppender()
        {
            var appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);
            try
            {
                LogHelper log = LogFactory.GetLogger(typeof(LogFactoryTests));
                log.Info("started");
                log.Warn("hot");
                log.Error("failed");

                // The memory appender collects every event logged through the root. Filtering by
                // logger name keeps only the three events of this test.
                LoggingEvent[] events = Array.FindAll(appender.GetEvents(), e => e.LoggerName == typeof(LogFactoryTests).FullName);
                Assert.Equal(3, events.Length);
                Assert.Equal(new[] { Level.Info, Level.Warn, Level.Error }, Array.ConvertAll(events, e => e.Level));
                Assert.Equal("hot", events[1].RenderedMessage);
            }
            finally
            {
                LogManager.ResetConfiguration();
            }
        }
    }
}
