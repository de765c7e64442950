// Starts the content website's stand-in: --port N (5080), --content FOLDER (the sample content
// beside the program), --store FOLDER (./store) where uploaded errors and feedback are kept.
using System;
using System.IO;
using System.Threading;

namespace GarveVia.ContentServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            string content = Path.Combine(AppContext.BaseDirectory, "content");
            string store = "store";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--content": content = args[i + 1]; break;
                    case "--store": store = args[i + 1]; break;
                    default: Console.Error.WriteLine("options: --port N --content FOLDER --store FOLDER"); return 2;
                }
            }
            Server server = new Server(port, Path.GetFullPath(content), Path.GetFullPath(store));
            server.Start();
            Console.WriteLine("Content server on " + server.Url + " (content " + content + ", store " + store + "); Ctrl+C stops it.");
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
