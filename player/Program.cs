// The start: builds the scene, runs the frame loop and reads the typed commands from standard input,
// one a frame; the end of input quits.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        SceneBuilder.Build(args.Contains("--mouse"));
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out string line) && !Commands.Execute(line, Console.Out))
            {
                break;
            }
            EngineLoop.Frame();
        }
    }
}
