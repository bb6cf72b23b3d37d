// Stand-in for the GameSparks game server: the console entry point (options, then serve until killed).

using System;
using System.Collections.Generic;
using System.Threading;

namespace GameSparksServer
{
    /// <summary>
    /// Parses --port, repeated --players SHORTCODE=N and --country, prints the bound port on
    /// standard output, then sleeps forever; an unknown or malformed option, or a count below 1,
    /// exits with 2.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 7240;
            string country = "";
            Dictionary<string, int> players = new Dictionary<string, int>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && value != null && int.TryParse(value, out port))
                {
                    i++;
                }
                else if (args[i] == "--players" && value != null && value.Contains("="))
                {
                    string[] parts = value.Split('=');
                    int count;
                    if (!int.TryParse(parts[1], out count) || count < 1)
                    {
                        return Usage();
                    }
                    players[parts[0]] = count;
                    i++;
                }
                else if (args[i] == "--country" && value != null)
                {
                    country = value;
                    i++;
                }
                else
                {
                    return Usage();
                }
            }

            Server server = new Server(port, players, country);
            int bound = server.Start();
            Console.Out.WriteLine("listening on 127.0.0.1:" + bound);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: GameSparksServer [--port N] [--players SHORTCODE=N]... [--country CODE]");
            return 2;
        }
    }
}
