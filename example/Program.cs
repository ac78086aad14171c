/*
 * Runs one check from the command line the way the host would. The first argument is the address,
 * and each further argument is a Name=integer setting put into an in-memory store. The plug-in
 * loads its options from that store, and those options are saved again and printed. The program
 * then starts a scanner, blocks until the completion callback hands over the result, and prints
 * the result. It exits with 2 for missing or malformed arguments, and with 0 once any result
 * arrives, even one in the error state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Sysavik.NetViewer.Plugins.API;
using Sysavik.NetViewer.Plugins.ICMP;

namespace Sysavik.NetViewer.Plugins.ICMP.Example
{
    /// <summary>
    /// Does the host's part: loads the settings, starts one check and prints its result.
    /// Usage: MultiPingExample.exe ADDRESS [Name=value ...]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: MultiPingExample.exe ADDRESS [Name=value ...]");
                return 2;
            }
            MemoryOptionsStore store = new MemoryOptionsStore();
            for (int index = 1; index < args.Length; index++)
            {
                // A split limit of 2 keeps any later '=' in the value: "A=1=2" gives "A" and
                // "1=2", which then fails to parse. "=5" passes with an empty name.
                string[] pair = args[index].Split(new[] { '=' }, 2);
                int value;
                if (pair.Length != 2 || !int.TryParse(pair[1], out value))
                {
                    Console.Error.WriteLine("Not a Name=number setting: " + args[index]);
                    return 2;
                }
                // A repeated name overwrites the earlier one, so the last value given wins.
                store.SetInt(pair[0], value);
            }

            MultiPingPlugin plugin = new MultiPingPlugin();
            ScannerOptions options = plugin.LoadOptions(store);
            // Printing a fresh store filled by Save lists exactly what the options write, defaults
            // for unnamed settings included, rather than echoing the arguments.
            MemoryOptionsStore saved = new MemoryOptionsStore();
            options.Save(saved);
            Console.WriteLine("Plug-in: " + plugin.Name);
            foreach (KeyValuePair<string, int> setting in saved)
            {
                Console.WriteLine("  {0}={1}", setting.Key, setting.Value);
            }

            ScanResult result = null;
            // The event exists before Start and stays set once set, so a callback that fires
            // before WaitOne, even inside Start, still releases the wait.
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                Scanner scanner = plugin.CreateScanner(args[0], new Login(), new Dictionary<string, string>(), options,
                    (scanResult, userObject) => { result = scanResult; done.Set(); }, null);
                scanner.Start();
                // There is no time limit, so this returns only after the callback has run.
                done.WaitOne();
            }
            // The result is not null here because the callback assigns it before calling Set.
            Console.WriteLine("State: {0}", result.State);
            Console.WriteLine("Value: {0} ms", result.LongValue);
            Console.WriteLine("Error code: {0}", result.ErrorCode);
            Console.WriteLine("Details:");
            Console.WriteLine(result.Details);
            return 0;
        }
    }
}
