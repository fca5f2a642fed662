// Stand-in for the simulator host, which cannot run here: tags from Tags.csv and an integrator that only
// advances the time. A step runs under a lock on the simulation: callers lock it to keep out of a step.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Simulator
{
    public class Tag
    {
        public string ID;
        public double Value;
        public double? Low;
        public double? High;
    }

    public class Simulation
    {
        private Timer timer;
        private Stopwatch clock = Stopwatch.StartNew();
        private double last;

        public Dictionary<string, Tag> Tags = new Dictionary<string, Tag>();
        public double Time;
        public double Speed = 1;
        public bool Running;
        public bool WatchDog;
        public event Action Stepped;

        public Simulation(string file)
        {
            Load(file);
        }

        public void Load(string file)
        {
            Time = 0;
            Tags = File.ReadAllLines(file).Where(line => line.Trim() != "").Select(line => line.Split(',')).ToDictionary(f => f[0], f => new Tag
            {
                ID = f[0],
                Value = Number(f[1]),
                Low = f.Length > 2 && f[2] != "" ? Number(f[2]) : (double?)null,
                High = f.Length > 3 && f[3] != "" ? Number(f[3]) : (double?)null
            });
        }

        public void Start()
        {
            Stop();
            last = clock.Elapsed.TotalSeconds;
            Running = true;
            timer = new Timer(Step, null, 100, 100);
        }

        public void Stop()
        {
            Running = false;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private void Step(object state)
        {
            lock (this)
            {
                if (Running)
                {
                    var now = clock.Elapsed.TotalSeconds;
                    Time += Speed * (now - last);
                    last = now;
                    Stepped?.Invoke();
                }
            }
        }

        public string Save()
        {
            return string.Join("\n", Tags.Values.Select(t => t.ID + "," + t.Value.ToString("R", CultureInfo.InvariantCulture)).Prepend(Time.ToString("R", CultureInfo.InvariantCulture)));
        }

        public void Restore(string text)
        {
            var lines = text.Split('\n');
            Time = Number(lines[0]);
            foreach (var f in lines.Skip(1).Select(line => line.Split(',')))
            {
                Tags[f[0]].Value = Number(f[1]);
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
