using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Alvotor.MetadataServices.TheMovieDB.org;
using TheMovieDbServer;
using Xunit;

namespace EltaTo.AMS.VideoImportUtility2.Tests
{
    /// <summary>
    /// The TheMovieDB stand-in on a free loopback port, and one tool pointed at it, as the program
    /// makes it (FrmMain.Tool), shared by every fetcher test.
    /// </summary>
    public class MovieDbFixture : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private readonly MovieDbServer _server;

        public TheMovieDBTool Tool { get; private set; }

        public MovieDbFixture()
        {
            int port = FreePort();
            _server = new MovieDbServer(port);
            _server.Start();

            // Read by TheMovieDBTool when it is made, so it is set before the first one.
            Environment.SetEnvironmentVariable("THEMOVIEDB_API_URL", "http://127.0.0.1:" + port + "/3");
            Tool = new TheMovieDBTool();
            Tool.PreferredLanguage = "en";
            Tool.FetchConfiguration();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A tool whose service address is a loopback port with nothing listening, as when the
        /// service is down.
        /// </summary>
        public static TheMovieDBTool OfflineTool()
        {
            string before = Environment.GetEnvironmentVariable("THEMOVIEDB_API_URL");
            Environment.SetEnvironmentVariable("THEMOVIEDB_API_URL", "http://127.0.0.1:" + FreePort() + "/3");
            try
            {
                return new TheMovieDBTool();
            }
            finally
            {
                Environment.SetEnvironmentVariable("THEMOVIEDB_API_URL", before);
            }
        }

        /// <summary>
        /// Starts a fetcher through <paramref name="start"/> and waits for its OnComplete, which
        /// the start action forwards with <see cref="Complete"/>.
        /// </summary>
        public static async Task<T> Run<T>(Action<TaskCompletionSource<T>> start)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            start(done);
            return await done.Task.WaitAsync(Timeout);
        }

        public static void Complete<T>(TaskCompletionSource<T> done, T result, bool cancelled, Exception error)
        {
            if (error != null)
            {
                done.SetException(error);
            }
            else if (cancelled)
            {
                done.SetCanceled();
            }
            else
            {
                done.SetResult(result);
            }
        }
    }

    [CollectionDefinition("MovieDb")]
    public class MovieDbCollection : ICollectionFixture<MovieDbFixture>
    {
    }
}
