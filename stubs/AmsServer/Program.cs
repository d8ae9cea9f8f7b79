// Stand-in for the AMS media server: starts it on a data folder and port until Ctrl+C or a termination request.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace AmsServer
{
    public static class Program
    {
        /// <summary>
        /// Usage: AmsServer --data &lt;folder&gt; [--port 47801]. The SNEBS port comes from the
        /// environment variable SNEBS_PORT (default 47800).
        /// </summary>
        public static int Main(string[] args)
        {
            string data = null;
            int port = 47801;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            if (data == null)
            {
                Console.Error.WriteLine("Usage: AmsServer --data <folder> [--port 47801]");
                return 2;
            }
            using (MediaServer server = new MediaServer(data, port))
            {
                // Ctrl+C and a termination request end the wait, so the server says leave on the way out.
                ManualResetEventSlim quit = new ManualResetEventSlim();
                using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; quit.Set(); });
                using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; quit.Set(); });
                server.Start();
                Console.WriteLine("AMS stand-in on http://127.0.0.1:" + port + "/, data in " + server.DataFolder + ", SNEBS port " + MediaServer.SnebsPort + ". Ctrl+C stops it.");
                quit.Wait();
            }
            return 0;
        }
    }
}
