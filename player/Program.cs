// The start: builds the updater's scene, switches it on and runs the frame loop until the application quits.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using UnityStandIn;

namespace LANNOLIX.Updater.Player
{
    public static class Program
    {
        public static void Main()
        {
            // A missing or malformed settings.json throws before any scene exists.
            var settings = JsonConvert.DeserializeObject<UpdaterScene.Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            UpdaterScene scene = UpdaterScene.Build(settings);
            // Build leaves the root inactive, and RunFrame skips behaviours on inactive objects,
            // so this line starts the scene.
            scene.Root.SetActive(true);

            var lines = new ConcurrentQueue<string>();
            // ReadLine blocks, so a background thread reads the console and queues each line; end
            // of input queues quit.
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
                lines.Enqueue("quit");
            }) { IsBackground = true }.Start();

            while (!Engine.IsQuitting)
            {
                Engine.RunFrame();
                // IsQuitting is rechecked for each line because a typed quit sets it inside Type,
                // so any lines after it are dropped.
                while (!Engine.IsQuitting && lines.TryDequeue(out string line))
                {
                    scene.Type(line);
                }
                Thread.Sleep(16);
            }
        }
    }
}
