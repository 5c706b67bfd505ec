// Replacement for the MagicLens backend (no registry serves it): the command line. It serves a data folder on
// 127.0.0.1 until Ctrl+C; each request is printed with its status.
using System;
using System.Globalization;
using System.Threading;

namespace MagicLens.Server
{
    public static class Program
    {
        private const string Usage =
@"usage: dotnet run --project stubs/Server -- --data <dir> [--port <n>] [--delay <ms>]
  --data <dir>    the data folder (users, release channels, user files, sessions, scenes)
  --port <n>      port on 127.0.0.1 (default 5080, the shipped project-settings.json's serviceLocation)
  --delay <ms>    wait this long before each answer (a slow connection)";

        public static int Main(string[] args)
        {
            string data = null;
            int port = 5080;
            int delay = 0;
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--data": data = args[++i]; break;
                        case "--port": port = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--delay": delay = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
                if (data == null)
                {
                    throw new ArgumentException("--data");
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            using (ManualResetEventSlim stop = new ManualResetEventSlim())
            using (BackendServer server = BackendServer.Start(data, port, Console.Out))
            {
                server.Delay = delay;
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                Console.WriteLine("MagicLens backend on " + server.BaseUrl + ", data " + server.DataFolder + " (Ctrl+C ends)");
                stop.Wait();
            }
            return 0;
        }
    }
}
