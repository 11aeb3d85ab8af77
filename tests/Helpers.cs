using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core;
using Example;
using UniRx.Async;
using UnityEngine;
using Xunit;

// The engine stand-in is one scene: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Collects the exceptions logged while it is alive.</summary>
    public sealed class LoggedExceptions : IDisposable
    {
        public readonly List<string> Messages = new List<string>();

        public LoggedExceptions() { Application.logMessageReceived += Log; }

        private void Log(string message, string stack, LogType type)
        {
            if (type == LogType.Exception) Messages.Add(message);
        }

        public void Dispose() => Application.logMessageReceived -= Log;
    }

    /// <summary>A scene from the example with its host, the way the program starts it.</summary>
    public sealed class Player : IDisposable
    {
        public readonly Scene Scene = new Scene();
        public readonly Host Host;

        // The test thread, a pool thread, is busy running frames: the pool gets threads enough for the
        // background loads at once rather than a few a second.
        static Player() => System.Threading.ThreadPool.SetMinThreads(16, 16);

        public Player() { Host = new Host(Scene); }

        public TourObject Tour => Scene.Tour as TourObject;

        public string Run(string command)
        {
            var output = new StringWriter();
            Host.Run(command, output);
            return output.ToString();
        }

        /// <summary>Runs frames until the condition holds; fails after twenty seconds.</summary>
        public void Until(Func<bool> condition)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < 20) Host.Frames(1);
            Assert.True(condition(), "condition not reached");
        }

        /// <summary>Launches a sample tour and waits for the start point's panorama.</summary>
        public void Launch(string meta = "meta.json")
        {
            Run("build 1 512 " + meta);
            Until(() => Scene.Callbacks.Count > 0 && Faces("txB") == Point(1));
            Host.Frames(100);
        }

        /// <summary>Runs frames until the task is done and gives its result.</summary>
        public T Await<T>(UniTask<T> task)
        {
            var awaiter = task.GetAwaiter();
            Until(() => awaiter.IsCompleted);
            return awaiter.GetResult();
        }

        public string Faces(string prefix) => Host.Faces(Tour.DefaultStrategy.defaultMaterial.Value, prefix);

        public static string Point(int id, string eye = "") =>
            string.Join(" ", Enumerable.Range(0, 6).Select(f => $"p{id}f{f}{eye}"));

        /// <summary>The screen point under which the floor lies at x, seen from point 1 looking along +x.</summary>
        public static string FloorAhead(float x)
        {
            var angle = Math.Atan2(1.6, x - 2) ;
            var y = (1 - Math.Tan(angle) / Math.Tan(Math.PI / 6)) / 2 * Screen.height;
            return $"{Screen.width / 2} {y:F0}";
        }

        public void Dispose() => Scene.Dispose();
    }
}
