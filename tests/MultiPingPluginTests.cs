/*
 * Runs MultiPingPlugin against loopback through the same host path as the example program. Scan
 * forces the request delay to zero, loads options from the given store and passes the wait event
 * as the user object. It then waits up to 30 seconds for the callback. The tests cover the option
 * defaults and their save/load round trip, success details with their averaged value, count
 * clamping and the message reported on failure.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using Sysavik.NetViewer.Plugins.API;
using Sysavik.NetViewer.Plugins.ICMP;
using Xunit;

namespace Sysavik.NetViewer.Plugins.ICMP.Tests
{
    public class MultiPingPluginTests
    {
        readonly MultiPingPlugin plugin = new MultiPingPlugin();

        /// <summary>
        /// Starts a scan of 127.0.0.1 as the host does and waits for the callback.
        /// </summary>
        ScanResult Scan(MemoryOptionsStore store)
        {
            // This overwrites any delay the caller put in the store, keeping every scan fast, and
            // it changes the store that was passed in.
            store.SetInt("RequestDelay", 0);
            ScannerOptions options = plugin.LoadOptions(store);
            ScanResult result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The event travels as userObject and the callback casts it back, so the lambda
                // captures only the result variable.
                Scanner scanner = plugin.CreateScanner("127.0.0.1", new Login(), null, options,
                    (scanResult, userObject) => { result = scanResult; ((ManualResetEvent)userObject).Set(); }, done);
                scanner.Start();
                // A scan that never completes fails the test with "no result" instead of hanging
                // it.
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)), "no result");
            }
            return result;
        }

        static string[] Lines(string details)
        {
            // StringSplitOptions.None keeps empty entries, so a trailing newline in Details would
            // add an empty line and change the counts checked below.
            return details.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        [Fact]
        public void SettingsHaveDefaultsAndComeBackAfterSave()
        {
            MultiPingOptions options = (MultiPingOptions)plugin.LoadOptions(new MemoryOptionsStore());
            // The defaults are 3 requests, 1 required response and a 500 ms delay.
            Assert.Equal(new[] { 3, 1, 500 }, new[] { options.RequestCount, options.ResponseCount, options.RequestDelayMs });

            options.RequestCount = 7;
            options.ResponseCount = 4;
            options.RequestDelayMs = 250;
            MemoryOptionsStore store = new MemoryOptionsStore();
            options.Save(store);
            MultiPingOptions loaded = (MultiPingOptions)plugin.LoadOptions(store);
            Assert.Equal(new[] { 7, 4, 250 }, new[] { loaded.RequestCount, loaded.ResponseCount, loaded.RequestDelayMs });
        }

        [Fact]
        public void CheckReportsAverageWithOneReplyLinePerRequest()
        {
            ScanResult result = Scan(new MemoryOptionsStore());
            Assert.Equal(ResultState.Succeeded, result.State);
            string[] lines = Lines(result.Details);
            // Three lines match the default request count of 3, one line per request.
            Assert.Equal(3, lines.Length);
            Assert.All(lines, line => Assert.StartsWith("Reply from 127.0.0.1: ", line));
            // This sums the time=N values and divides with integer division, so the expected
            // average is truncated. For example, times 1, 1 and 0 sum to 2, and 2 / 3 gives 0.
            long sum = lines.Sum(line => long.Parse(Regex.Match(line, "time=(\\d+)").Groups[1].Value));
            Assert.Equal(sum / 3, result.LongValue);
        }

        [Theory]
        [InlineData(11, 1, 10)]
        [InlineData(0, 9, 1)]
        public void RequestAndResponseCountsAreClamped(int requestCount, int responseCount, int expectedRequests)
        {
            MemoryOptionsStore store = new MemoryOptionsStore { { "RequestCount", requestCount }, { "ResponseCount", responseCount } };
            ScanResult result = Scan(store);
            Assert.Equal(ResultState.Succeeded, result.State);
            Assert.Equal(expectedRequests, Lines(result.Details).Length);
        }

        [Fact]
        public void TooFewRepliesReportTheFirstFailure()
        {
            // The expected text is whatever message this platform gives for a negative ping
            // timeout, so the test does not depend on its wording.
            string expected = Assert.ThrowsAny<Exception>(() => new Ping().Send(IPAddress.Loopback, -1000, new byte[8])).Message;
            ScanResult result = Scan(new MemoryOptionsStore { { "Timeout", -1 } });
            Assert.Equal(ResultState.Error, result.State);
            // Details must equal that message exactly, with no extra text around the first
            // failure.
            Assert.Equal(expected, result.Details);
        }
    }
}
