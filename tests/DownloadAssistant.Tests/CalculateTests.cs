using DownloadAssistant.Kernel;
using Xunit;

namespace DownloadAssistant.Tests
{
    /// <summary>
    /// The sizes, rates and times that the device sends as text and the task list sorts by.
    /// </summary>
    public class CalculateTests
    {
        /// <summary>
        /// A text with no unit, or whose number does not parse, gives 0 rather than throwing.
        /// </summary>
        [Theory]
        [InlineData("1.5 MB", 1.5 * 1024 * 1024)]
        [InlineData("512 bytes", 512)]
        [InlineData("2 gb", 2.0 * 1024 * 1024 * 1024)]
        [InlineData("12", 0)]
        [InlineData("abc MB", 0)]
        [InlineData("", 0)]
        public void CalculateSize_ReadsNumberAndUnit(string text, double expected)
        {
            Assert.Equal(expected, CgiCtrl.CalculateSize(text));
        }

        /// <summary>
        /// GB/s is not among the rate units, so it reads as 0, the same as a null text.
        /// </summary>
        [Theory]
        [InlineData("2 KB/s", 2048)]
        [InlineData("3 B/s", 3)]
        [InlineData("1 MB/s", 1024 * 1024)]
        [InlineData("1 GB/s", 0)]
        [InlineData(null, 0)]
        public void CalculateRate_ReadsNumberAndUnit(string text, double expected)
        {
            Assert.Equal(expected, CgiCtrl.CalculateRate(text));
        }

        /// <summary>
        /// Parts may come in any order, singular or plural, and are summed: 2 days and 1 hour give
        /// 2 * 86400 + 3600 = 176400 seconds. An unknown unit or a bad number gives 0.
        /// </summary>
        [Theory]
        [InlineData("1 minute, 30 seconds", 90)]
        [InlineData("2 day, 1 hours", 2 * 86400 + 3600)]
        [InlineData("5 minutes", 300)]
        [InlineData("1 hour, 2 days, 1 second", 3600 + 2 * 86400 + 1)]
        [InlineData("3 weeks", 0)]
        [InlineData("x minutes", 0)]
        [InlineData("- -", 0)]
        public void CalculateETA_SumsParts(string text, double expected)
        {
            Assert.Equal(expected, CgiCtrl.CalculateETA(text));
        }
    }
}
