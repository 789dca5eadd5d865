// Stands in for the game's backend server: starts the server stand-in on the port given as the first argument.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8642;
            if (args.Length > 0)
            {
                port = int.Parse(args[0]);
            }

            Server server = new Server();
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.BaseUrl);

            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (object sender, ConsoleCancelEventArgs e) =>
            {
                e.Cancel = true;
                quit.Set();
            };
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
