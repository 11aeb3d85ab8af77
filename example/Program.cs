// The example host: builds the scene, runs the engine loop and reads the user's commands from standard input
// (see README.md). Commands are taken one at a time; between them the loop keeps running.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static int Main()
        {
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            using (var scene = new Scene())
            {
                var host = new Host(scene);
                while (true)
                {
                    if (lines.TryTake(out var line, 15))
                    {
                        Console.WriteLine("> " + line);
                        if (!host.Run(line, Console.Out)) break;
                    }
                    else if (lines.IsCompleted) break;
                    else Engine.Frame();
                }
            }
            return 0;
        }
    }
}
