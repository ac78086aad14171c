/*
 * Pings the first resolved address a configured number of times on a thread-pool thread, then
 * folds the results of the individual requests into one scan outcome. Once DNS resolution
 * finishes, BeginPing sends the requests one after another, with a pause after each, and stores
 * each result in its own array slot. OnCompleted then counts the successes. When enough requests
 * succeed it reports their average round-trip time; otherwise it reports the first failure.
 * Exceptions are turned into error codes by searching their inner-exception chain for a
 * SocketException.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Threading;
using Sysavik.NetViewer.Plugins.API;

namespace Sysavik.NetViewer.Plugins.ICMP
{
    public class MultiPingScanner : DnsScanner
    {
        /// <summary>
        /// A static, read-only payload sent as the data of every echo request.
        /// </summary>
        static readonly byte[] Buffer = Encoding.UTF8.GetBytes("ICMP echo by Sysavik Net Viewer");

        #region Construction

        public MultiPingScanner(string address, MultiPingOptions options, ScanCompletedCallback callback, object userObject)
            : base(address, options, callback, userObject)
        {
        }
        #endregion

        protected override void OnAddressResolved(IPAddress[] ipAddresses)
        {
            try
            {
                // Only the first resolved address is pinged. An empty array throws here and is
                // reported through OnException. The blocking sends and sleeps run on a pool thread
                // rather than the caller's thread.
                ThreadPool.QueueUserWorkItem(BeginPing, ipAddresses[0]);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        void BeginPing(object obj)
        {
            Ping ping = null;
            try
            {
                IPAddress ipPing = (IPAddress)obj;

                MultiPingOptions multiOptions = (MultiPingOptions)Options;
                int requestCount = multiOptions.RequestCount;
                // Clamps the request count to the range 1 to 10. For example, 0 becomes 1 and 25
                // becomes 10.
                requestCount = Math.Max(1, requestCount);
                requestCount = Math.Min(10, requestCount);
                int requestDelayMs = multiOptions.RequestDelayMs;
                // Clamps the delay to the range 0 to 30000 ms, so a negative value means no pause.
                requestDelayMs = Math.Max(0, requestDelayMs);
                requestDelayMs = Math.Min(30000, requestDelayMs);
                ping = new Ping();
                ScanResult[] scanResults = new ScanResult[requestCount];

                for (int index = 0; index < requestCount; index++)
                {
                    try
                    {
                        // A synchronous send. The timeout setting is in seconds and is converted
                        // to milliseconds.
                        PingReply reply = ping.Send(ipPing, Options.TimeoutSec * 1000, Buffer);
                        if (reply != null)
                        {
                            if (reply.Status == IPStatus.Success)
                            {
                                long time = reply.RoundtripTime;
                                string details = string.Format("Reply from {0}: bytes={1}, time={2}, TTL={3}",
                                    reply.Address,
                                    reply.Buffer != null ? reply.Buffer.Length : 0, time,
                                    reply.Options != null ? reply.Options.Ttl : 0);
                                // Stores the round-trip time in milliseconds as the value of the
                                // result, which OnCompleted later averages.
                                scanResults[index] = ScanResult.Succeeded(time, details);
                            }
                            else
                            {
                                // Maps a non-success status to an error code. The details name the
                                // responding host when the reply carries an address.
                                int errorCode = Scanner.GetIPStatusErrorCode(reply.Status);
                                string details;
                                if (reply.Address != null)
                                {
                                    details = string.Format("Reply from {0}: {1}", reply.Address, reply.Status);
                                }
                                else
                                {
                                    details = reply.Status.ToString();
                                }
                                scanResults[index] = ScanResult.Error(errorCode, details);
                            }
                        }
                        else
                        {
                            // Should not happen.
                            // Ping.Send throws PingException on error.
                            scanResults[index] = ScanResult.Error(0, "");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching the exception for each request records the failure in its slot
                        // and lets the remaining requests still run.
                        int errorCode = GetErrorCode(ex);
                        scanResults[index] = ScanResult.Error(errorCode, ex.Message);
                    }
                    // The pause also follows the last request, so 3 requests with a 500 ms delay
                    // add 1.5 s before completion.
                    if (requestDelayMs > 0)
                    {
                        Thread.Sleep(requestDelayMs);
                    }
                }

                OnCompleted(scanResults);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
            // Runs on both the success path and the exception path. Exceptions from Dispose are
            // swallowed so they cannot replace the scan result.
            if (ping != null)
            {
                try
                {
                    ping.Dispose();
                }
                catch (Exception)
                {
                    // Ignore exceptions.
                }
            }
        }

        void OnCompleted(ScanResult[] scanResults)
        {
            // Aggregates the results of the individual requests into the single outcome reported
            // for this scan.
            int countSucceeded = 0;
            long sumSucceeded = 0;
            ScanResult failedResult = null;
            StringBuilder sbDetails = new StringBuilder();
            MultiPingOptions multiOptions = (MultiPingOptions)Options;
            int responseCount = multiOptions.ResponseCount;
            responseCount = Math.Max(1, responseCount);
            // The required reply count is clamped to the range 1 to the number of requests. For
            // example, ResponseCount 5 with 3 requests becomes 3, so every request must succeed.
            responseCount = Math.Min(scanResults.Length, responseCount);

            for (int index = 0; index < scanResults.Length; index++)
            {
                ScanResult scanResult = scanResults[index];
                if (scanResult != null)
                {
                    if (scanResult.State == ResultState.Succeeded)
                    {
                        countSucceeded++;
                        sumSucceeded += scanResult.LongValue;
                    }
                    else if (failedResult == null)
                    {
                        // Only the first failure is kept; later failures only add to the details
                        // text.
                        failedResult = scanResult;
                    }

                    if (!string.IsNullOrEmpty(scanResult.Details))
                    {
                        // Details from all the results are joined one per line, and the trailing
                        // newline is trimmed below.
                        sbDetails.AppendLine(scanResult.Details);
                    }
                }
            }

            string details = sbDetails.ToString().TrimEnd();
            if (countSucceeded >= responseCount)
            {
                // Integer average of the successful times. For example, times of 10, 15 and 21
                // give 46 / 3 = 15. countSucceeded is at least responseCount, which is at least 1,
                // so the division cannot be by zero.
                sumSucceeded /= countSucceeded;
                OnSucceeded(sumSucceeded, details);
            }
            else if (failedResult != null)
            {
                // With too few successes, the first failed result is passed to the OnCompleted
                // overload that takes a single result. Its own details replace the combined text.
                OnCompleted(failedResult);
            }
            else
            {
                // Error code 0 is reported together with the combined details.
                OnError(0, details);
            }
        }

        /// <summary>
        /// Walks the InnerException chain and maps the first SocketException found. It returns 0 if
        /// the chain contains none.
        /// </summary>
        int GetErrorCode(Exception ex)
        {
            while (ex != null)
            {
                SocketException se = ex as SocketException;
                if (se != null)
                {
                    return Scanner.GetSocketErrorCode(se.SocketErrorCode);
                }
                ex = ex.InnerException;
            }
            return 0;
        }

        void OnException(Exception ex)
        {
            int errorCode = GetErrorCode(ex);
            // Passes the exception itself together with the mapped code, which may be 0.
            OnError(errorCode, ex);
        }
    }
}
