/*
 * Tests the FTP upload item end to end. One test hosts an in-process FTP server with anonymous
 * login, rooted in a temp folder. It queues an item for a file of random bytes, runs the queue
 * through a shared helper, and checks that the bytes land intact under the created folder with the
 * overridden name. The other test targets a port where nothing listens and expects an error rather
 * than a cancellation. Both build their items with CreateItem, which joins the loopback address
 * and port into HostName.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using MediaSuite.Core;
using MediaSuite.Internet;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace RingFactory.Tests
{
    public class FTPUploadProgressItemTests
    {
        private static int GetFreePort()
        {
            // Binding port 0 lets the operating system pick an unused port, and stopping the
            // listener frees that port for the test to reuse.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static FTPUploadProgressItem CreateItem(string inputPath, int port)
        {
            return new FTPUploadProgressItem
            {
                UserName = "anonymous",
                Password = "ringtone@example.com",
                HostName = "127.0.0.1:" + port,
                InputPath = inputPath,
                BasePath = "",
                CreatePath = "123456",
                OutputFileNameOverride = "MySong.mp3"
            };
        }

        [Fact]
        public async Task UploadsTheRingtoneIntoTheCreatedFolder()
        {
            // A GUID-named folder keeps each run's files apart, and the finally block deletes it.
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string ringtone = Path.Combine(root, "My Song.mp3");
            byte[] bytes = new byte[100000];
            // The fixed seed makes the random payload the same on every run.
            new Random(1).NextBytes(bytes);
            File.WriteAllBytes(ringtone, bytes);

            int port = GetFreePort();
            ServiceCollection services = new ServiceCollection();
            services.Configure<DotNetFileSystemOptions>(options => options.RootPath = Path.Combine(root, "server"));
            services.Configure<FtpServerOptions>(options =>
            {
                options.ServerAddress = "127.0.0.1";
                options.Port = port;
            });
            services.AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication());

            using (ServiceProvider provider = services.BuildServiceProvider())
            {
                IFtpServerHost server = provider.GetRequiredService<IFtpServerHost>();
                await server.StartAsync(CancellationToken.None);
                try
                {
                    ProgressItemQueue queue = new ProgressItemQueue();
                    queue.Add(CreateItem(ringtone, port));

                    Assert.Equal(1, ProgressItemQueueTests.Run(queue));
                    Assert.Null(queue.ErrorMessage);
                    Assert.Equal(100.0, queue.PercentComplete);
                    Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(root, "server", "123456", "MySong.mp3")));
                }
                finally
                {
                    await server.StopAsync(CancellationToken.None);
                    Directory.Delete(root, true);
                }
            }
        }

        [Fact]
        public void UploadWithNoServerEndsWithAnError()
        {
            string ringtone = Path.GetTempFileName();
            try
            {
                ProgressItemQueue queue = new ProgressItemQueue();
                // No server is started, so nothing listens on this freshly freed port.
                queue.Add(CreateItem(ringtone, GetFreePort()));

                Assert.Equal(1, ProgressItemQueueTests.Run(queue));
                Assert.NotNull(queue.ErrorMessage);
                // A failed upload must not be reported as a cancellation.
                Assert.False(queue.Canceled);
            }
            finally
            {
                File.Delete(ringtone);
            }
        }
    }
}
