using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

// The Unity player's part: builds the named scene, runs the frame loop and feeds it the commands
// typed (or piped) on standard input, one a line, in order; at the end of the input it quits.
public static class Program
{
    static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
    static volatile bool endOfInput;
    static bool waiting;

    public static void Main(string[] args)
    {
        Scenes.Register();
        EngineHost.TextChanged += (text, value) => Console.WriteLine($"[text] {text.gameObject.name}: {value}");
        EngineHost.SoundPlayed += clip => Console.WriteLine($"[sound] {clip.name}");
        EngineHost.LoadSceneNow(args.Length > 0 ? args[0] : "StartPage");
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                lines.Enqueue(line);
                EngineHost.Post(Pump);
            }
            endOfInput = true;
            EngineHost.Post(Pump);
        }) { IsBackground = true }.Start();
        EngineHost.Run();
    }

    // Runs on the frame loop's thread. A `wait` pauses the queue (frames keep running) and a timer
    // resumes it, so the commands after it run that much later.
    static void Pump()
    {
        while (!waiting && lines.TryDequeue(out string line))
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "wait" && float.TryParse(words[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
            {
                Console.WriteLine("> " + line.Trim());
                waiting = true;
                Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ => EngineHost.Post(() => { waiting = false; Pump(); }));
                return;
            }
            Commands.Execute(line);
        }
        if (!waiting && endOfInput && lines.IsEmpty) Commands.Execute("quit");
    }
}
