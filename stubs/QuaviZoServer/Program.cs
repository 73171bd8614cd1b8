// Stand-in for the QuaviZo records service: serves it on 127.0.0.1 until Enter is pressed or the
// process is stopped.
using System;
using System.IO;
using System.Threading;

namespace QuaviZoServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: QuaviZoServer.exe PORT [DATA-FILE]");
                return 2;
            }

            var data_file = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            using (var service = new QuaviZoService(data_file, port))
            {
                service.Start();
                Console.WriteLine($"QuaviZo stand-in serving {service.Url}");
                if (Console.In.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
