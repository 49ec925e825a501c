/*
 * Runs the exposure-control plug-in from the console, with Program as its host, so every call to
 * Logging is printed to standard output as the level in brackets and then the message. Main reads
 * the exposure length and count, initialises the plug-in, prints its name, explanation and CanUse,
 * and shows its config. It then activates it, starts and stops one exposure per loop pass with a
 * sleep between, and inactivates and disposes it.
 */
using System;
using System.Globalization;
using System.Threading;
using com.bridenia.iAG.IO;
using com.bridenia.iAG.PluginHost;

namespace com.bridenia.iAG.IO.ExposureControlEosUsb.Example
{
    /// <summary>
    /// Does the host program's part: loads the plug-in and drives it through its contract
    /// </summary>
    class Program : IiAGPluginHost
    {
        public bool IsLoggingEnable
        {
            get { return true; }
        }

        public void Logging(Loglevel level, string message)
        {
            Console.WriteLine("[" + level + "] " + message);
        }

        // Example.exe [seconds of each exposure, default 2] [number of exposures, default 1]
        [STAThread]
        static void Main(string[] args)
        {
            // Parsing uses the invariant culture, so "1.5" means one and a half seconds on any
            // locale; a malformed argument throws before the plug-in is created.
            double seconds = args.Length > 0 ? Double.Parse(args[0], CultureInfo.InvariantCulture) : 2;
            int exposures = args.Length > 1 ? Int32.Parse(args[1]) : 1;

            IExposureControlPlugin plugin = new ExposureControlEosUsb();
            plugin.Initialize(new Program());
            Console.WriteLine("FullName: " + plugin.FullName);
            Console.WriteLine("Explanation: " + plugin.Explanation);
            Console.WriteLine("CanUse: " + plugin.CanUse);
            plugin.ShowConfig();
            plugin.Activate();
            for (int exposure = 0; exposure < exposures; exposure++)
            {
                plugin.StartExposuring();
                // The exposure lasts as long as this sleep, so its length is only as exact as
                // Thread.Sleep; for example, "2.5" gives about 2500 ms between start and stop.
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                plugin.StopExposuring();
            }
            plugin.Inactivate();
            plugin.Dispose();
        }
    }
}
