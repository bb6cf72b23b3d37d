// The host's part, standing in for the Unity player's main loop: `dotnet run --project example [-- --prefs FILE]`.
// Frames run in step with the clock (one 0.02 s frame per 20 ms); commands come from standard input,
// one a line, and run between frames. The log goes to standard error, `show` to standard output.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string prefs = "player.prefs";
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--prefs")
            {
                prefs = args[i + 1];
            }
        }
        Host.Boot(prefs);

        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(line);
            }
            inputEnded = true;
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        long frames = 0;
        int waitFrames = 0;
        while (!EngineHost.QuitRequested && !Host.QuitCommanded)
        {
            string command;
            while (waitFrames == 0 && !Host.QuitCommanded && lines.TryDequeue(out command))
            {
                string[] words = command.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                float seconds;
                if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    // Let that much time pass (in frames, in step with the clock) before the next command.
                    waitFrames = Host.FramesFor(seconds);
                    break;
                }
                string output = Host.Execute(command);
                if (output.Length > 0)
                {
                    Console.WriteLine(output);
                }
            }
            if (Host.QuitCommanded || (inputEnded && waitFrames == 0 && lines.IsEmpty))
            {
                break;
            }
            EngineHost.Step();
            frames++;
            if (waitFrames > 0)
            {
                waitFrames--;
            }
            long ahead = frames * 20 - clock.ElapsedMilliseconds;
            if (ahead > 0)
            {
                Thread.Sleep((int)ahead);
            }
        }
        return 0;
    }
}
