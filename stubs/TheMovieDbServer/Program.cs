// Stand-in for the TheMovieDB.org v3 web API: command line start (--port N, default 47802).
using System;
using System.Threading;

namespace TheMovieDbServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 47802;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
            }
            using (MovieDbServer server = new MovieDbServer(port))
            {
                server.Start();
                Console.WriteLine("TheMovieDB stand-in listening on http://127.0.0.1:" + port + "/3 (Ctrl+C stops it)");
                ManualResetEvent done = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.WaitOne();
            }
            return 0;
        }
    }
}
