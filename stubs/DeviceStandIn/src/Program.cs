// Stand-in for the storage device's web API (not rebuilt: a plain stand-in): runs the device on
// 127.0.0.1 until Enter or Ctrl+C.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceStandIn
{
    public static class Program
    {
        /// <summary>
        /// DeviceStandIn port account password hostname rootDir (port 0 picks a free port).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: DeviceStandIn port account password hostname rootDir");
                return 1;
            }

            using (var device = new Device(int.Parse(args[0]), args[1], args[2], args[3], args[4]))
            {
                device.Start();
                Console.WriteLine("Listening on {0}/ (Enter or Ctrl+C stops)", device.Url);

                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                // Without a console (stdin at its end) only Ctrl+C stops.
                Task.Run(() =>
                {
                    if (Console.ReadLine() != null) done.Set();
                });
                done.Wait();
            }
            return 0;
        }
    }
}
