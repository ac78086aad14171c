// Stand-in for the host program's plug-in API: scanners and their results.
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Sysavik.NetViewer.Plugins.API
{
    public enum ResultState
    {
        Succeeded,
        Error
    }

    public class ScanResult
    {
        public ResultState State { get; private set; }
        public long LongValue { get; private set; }
        public int ErrorCode { get; private set; }
        public string Details { get; private set; }

        public static ScanResult Succeeded(long value, string details)
        {
            return new ScanResult { State = ResultState.Succeeded, LongValue = value, Details = details };
        }

        public static ScanResult Error(int errorCode, string details)
        {
            return new ScanResult { State = ResultState.Error, ErrorCode = errorCode, Details = details };
        }
    }

    public delegate void ScanCompletedCallback(ScanResult result, object userObject);

    public abstract class Scanner
    {
        readonly ScanCompletedCallback callback;
        readonly object userObject;

        public string Address { get; private set; }
        public ScannerOptions Options { get; private set; }

        protected Scanner(string address, ScannerOptions options, ScanCompletedCallback callback, object userObject)
        {
            Address = address;
            Options = options;
            this.callback = callback;
            this.userObject = userObject;
        }

        /// <summary>
        /// Called by the host; the result arrives later through the callback.
        /// </summary>
        public abstract void Start();

        protected void OnCompleted(ScanResult result)
        {
            callback(result, userObject);
        }

        protected void OnSucceeded(long value, string details)
        {
            OnCompleted(ScanResult.Succeeded(value, details));
        }

        protected void OnError(int errorCode, string details)
        {
            OnCompleted(ScanResult.Error(errorCode, details));
        }

        protected void OnError(int errorCode, Exception ex)
        {
            OnError(errorCode, ex.Message);
        }

        public static int GetIPStatusErrorCode(IPStatus status)
        {
            return (int)status;
        }

        public static int GetSocketErrorCode(SocketError error)
        {
            return (int)error;
        }
    }

    /// <summary>
    /// Resolves the address off the caller's thread, then hands the addresses to the subclass.
    /// </summary>
    public abstract class DnsScanner : Scanner
    {
        protected DnsScanner(string address, ScannerOptions options, ScanCompletedCallback callback, object userObject)
            : base(address, options, callback, userObject)
        {
        }

        public override void Start()
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(Address, out ipAddress))
            {
                OnAddressResolved(new IPAddress[] { ipAddress });
            }
            else
            {
                ThreadPool.QueueUserWorkItem(Resolve);
            }
        }

        void Resolve(object state)
        {
            IPAddress[] ipAddresses;
            try
            {
                ipAddresses = Dns.GetHostAddresses(Address);
            }
            catch (Exception ex)
            {
                SocketException se = ex as SocketException;
                OnError(se != null ? GetSocketErrorCode(se.SocketErrorCode) : 0, ex);
                return;
            }
            OnAddressResolved(ipAddresses);
        }

        protected abstract void OnAddressResolved(IPAddress[] ipAddresses);
    }
}
