// The start: plays the engine's part. It builds the scene (Scene.cs), runs the frame loop in real time and
// feeds it the commands read from standard input (see README.md).
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        Settings.Apply();
        var scene = Scene.Build();
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        bool background = false;
        while (!EngineLoop.quitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // An app in the background gets no frames.
            if (!background) EngineLoop.Frame((float)Math.Min(now - last, 0.1));
            last = now;
            while (now >= waitUntil && commands.TryTake(out var command))
            {
                float wait = 0;
                try { wait = scene.Command(command); }
                catch (Exception e) { Console.WriteLine(e.Message); }
                background = command.Trim() == "background" || background && command.Trim() != "foreground";
                if (wait > 0) waitUntil = now + wait;
            }
            Thread.Sleep(16);
        }
    }
}
