using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

// Unity's part: builds the scenes, runs the frame loop in real time and carries out the commands
// read from standard input, one a line, until the input ends.
var world = new World(Application.isBatchMode) { Print = Console.WriteLine };
var clock = Stopwatch.StartNew();
world.Pace = () => Thread.Sleep(Math.Max(0, (int)(Time.time * 1000 - clock.ElapsedMilliseconds)));
var lines = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;)
        lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();
while (!lines.IsCompleted)
{
    if (lines.TryTake(out string line))
        world.Command(line);
    else
        world.Frame();
}
