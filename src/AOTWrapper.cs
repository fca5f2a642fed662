using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Simulator;
using static System.FormattableString;

namespace BelneLia.AspenOperatorTraining.ServiceWrapper
{
    public class AOTWrapper
    {
        private class Project
        {
            public string Name;
            public string Folder;
            public Simulation Sim;
            public string HistoryFile;
            public bool AlarmsEnabled;
            public bool AutoSnapshots;
            public double NextSnapshot;
            public List<Tuple<double, string, double>> Steps = new List<Tuple<double, string, double>>();
            public HashSet<string> Selected = new HashSet<string>();
            public HashSet<string> Acknowledged = new HashSet<string>();
        }

        private string projectsPath;
        private string historyPath;
        private Dictionary<string, Project> projects = new Dictionary<string, Project>();
        private Dictionary<Guid, bool> clients = new Dictionary<Guid, bool>();
        private List<Tuple<Guid, string>> log = new List<Tuple<Guid, string>>();

        public void Initialize()
        {
            projectsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["ProjectsPath"]);
            historyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["HistoryPath"]);
            Directory.CreateDirectory(historyPath);
        }

        private string Log(Guid clientid, string action, string projectname, string result)
        {
            lock (log)
            {
                log.Add(Tuple.Create(clientid, string.Join(" ", DateTime.Now.ToString("s"), clientid, action, projectname, result)));
            }
            return result;
        }

        // Finds the open project and runs the action under its lock, then drops stale acknowledgements; an error becomes the answer.
        private string Run(Guid clientid, string projectname, Func<Project, string> action, [CallerMemberName] string name = null)
        {
            Project p;
            lock (projects)
            {
                projects.TryGetValue(projectname, out p);
            }
            if (p == null)
            {
                return Log(clientid, name, projectname, (IsProject(projectname) ? "Project not open: " : "Unknown project: ") + projectname);
            }
            lock (p.Sim)
            {
                try
                {
                    var result = action(p);
                    Check(p);
                    return Log(clientid, name, projectname, result);
                }
                catch (Exception e)
                {
                    return Log(clientid, name, projectname, e.Message);
                }
            }
        }

        private bool IsProject(string projectname)
        {
            return File.Exists(Path.Combine(projectsPath, projectname, "Tags.csv"));
        }

        // One integrator step, under the project's lock: due sequence steps, acknowledgements, snapshots, history.
        private void Step(Project p)
        {
            var due = p.Steps.Where(s => s.Item1 <= p.Sim.Time).OrderBy(s => s.Item1).ToList();
            p.Steps.RemoveAll(due.Contains);
            foreach (var s in due)
            {
                p.Sim.Tags[s.Item2].Value = s.Item3;
            }
            Check(p);
            if (p.AutoSnapshots && p.Sim.Time >= p.NextSnapshot)
            {
                var name = "Auto_" + (int)p.Sim.Time;
                Snapshot(p, name, name);
                p.NextSnapshot = p.Sim.Time + 60;
            }
            if (p.HistoryFile != null)
            {
                File.AppendAllText(p.HistoryFile, string.Join(",", new[] { p.Sim.Time }.Concat(p.Sim.Tags.Values.Select(t => t.Value)).Select(v => v.ToString(CultureInfo.InvariantCulture))) + "\n");
            }
        }

        private static string[] Read(string file)
        {
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("File not found: " + Path.GetFileName(file));
            }
            return File.ReadAllLines(file);
        }

        private static IEnumerable<string> Files(string folder, string pattern)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, pattern).OrderBy(f => f) : Enumerable.Empty<string>();
        }

        public Guid ApplyClientID()
        {
            var clientid = Guid.NewGuid();
            lock (clients)
            {
                clients[clientid] = false;
            }
            Log(clientid, "ApplyClientID", null, "OK");
            return clientid;
        }

        public string RunCommand(string cmdname, string arg)
        {
            try
            {
                var process = Process.Start(new ProcessStartInfo(cmdname, arg) { UseShellExecute = false, RedirectStandardOutput = true });
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Log(Guid.Empty, "RunCommand", cmdname, output);
            }
            catch (Exception e)
            {
                return Log(Guid.Empty, "RunCommand", cmdname, "Cannot run " + cmdname + ": " + e.Message);
            }
        }

        public List<string> GetAOTProject(Guid clientid)
        {
            var names = Directory.GetDirectories(projectsPath).Select(Path.GetFileName).Where(IsProject).OrderBy(n => n).ToList();
            Log(clientid, "GetAOTProject", null, string.Join(",", names));
            return names;
        }

        public string OpenAOTProject(Guid clientid, string projectname)
        {
            var result = "OK";
            lock (projects)
            {
                if (!IsProject(projectname))
                {
                    result = "Unknown project: " + projectname;
                }
                else if (!projects.ContainsKey(projectname))
                {
                    var folder = Path.Combine(projectsPath, projectname);
                    var p = new Project { Name = projectname, Folder = folder, Sim = new Simulation(Path.Combine(folder, "Tags.csv")) };
                    p.Sim.Stepped += () => Step(p);
                    projects.Add(projectname, p);
                }
            }
            return Log(clientid, "OpenAOTProject", projectname, result);
        }

        public string StartIntegrator(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => { p.Sim.Start(); return "OK"; });
        }

        public string StopIntegrator(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => { p.Sim.Stop(); return "OK"; });
        }

        public string IsIntegratorRunning(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => p.Sim.Running.ToString());
        }

        public string SetSpeed(Guid clientid, string projectname, double speed)
        {
            return Run(clientid, projectname, p =>
            {
                if (!(speed > 0))
                {
                    return "Speed must be above 0";
                }
                p.Sim.Speed = speed;
                return "OK";
            });
        }

        private static object State(Project p)
        {
            lock (p.Sim)
            {
                return new { p.Name, p.Sim.Running, p.Sim.Time, p.Sim.Speed, History = p.HistoryFile != null, p.AlarmsEnabled, p.Sim.WatchDog, p.AutoSnapshots };
            }
        }

        public string GetProjectState(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => JsonConvert.SerializeObject(State(p)));
        }

        public string GetRunningProjectsState(Guid clientid)
        {
            lock (projects)
            {
                return Log(clientid, "GetRunningProjectsState", null, JsonConvert.SerializeObject(projects.Values.Select(State)));
            }
        }

        public string GetRunningProjectData(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => JsonConvert.SerializeObject(p.Sim.Tags.Values));
        }

        public string GetVariableValues(Guid clientid, string projectname, string tagsID)
        {
            return Run(clientid, projectname, p => JsonConvert.SerializeObject(tagsID.Split(',').Distinct().ToDictionary(id => id, id => p.Sim.Tags.ContainsKey(id) ? p.Sim.Tags[id].Value : (double?)null)));
        }

        public string SetRunningTagData(Guid clientid, string projectname, string tagID, object tagValue)
        {
            return Run(clientid, projectname, p =>
            {
                double value;
                if (!p.Sim.Tags.ContainsKey(tagID))
                {
                    return "Unknown tag: " + tagID;
                }
                if (!double.TryParse(Convert.ToString(tagValue, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return "Bad value: " + tagValue;
                }
                p.Sim.Tags[tagID].Value = value;
                lock (clients)
                {
                    if (clients.ContainsKey(clientid) && clients[clientid])
                    {
                        Directory.CreateDirectory(Path.Combine(p.Folder, "Sequences"));
                        File.AppendAllText(Path.Combine(p.Folder, "Sequences", "Record_" + clientid + ".seq"), Invariant($"{p.Sim.Time},{tagID},{value}\n"));
                    }
                }
                return "OK";
            });
        }

        public Stream GetImage(Guid clientid, string projectname, string imagename, string subProjectName)
        {
            var file = Path.Combine(projectsPath, projectname, subProjectName, imagename);
            var found = File.Exists(file);
            Log(clientid, "GetImage", projectname, found ? "OK" : "File not found: " + imagename);
            return found ? File.OpenRead(file) : null;
        }

        public string GetLog(Guid clientid, string parameter)
        {
            lock (log)
            {
                return JsonConvert.SerializeObject(log.Where(l => l.Item1 == clientid && l.Item2.Contains(parameter ?? "")).Select(l => l.Item2));
            }
        }

        public string CloseRuntimeProject(Guid clientid, string projectname)
        {
            var result = Run(clientid, projectname, p => { p.Sim.Stop(); return "OK"; });
            lock (projects)
            {
                projects.Remove(projectname);
            }
            return result;
        }

        public string CloseAllProjects()
        {
            List<string> names;
            lock (projects)
            {
                names = projects.Keys.ToList();
            }
            foreach (var name in names)
            {
                CloseRuntimeProject(Guid.Empty, name);
            }
            return Log(Guid.Empty, "CloseAllProjects", null, "OK");
        }

        private static void Snapshot(Project p, string snapshotname, string snapshotID)
        {
            Directory.CreateDirectory(Path.Combine(p.Folder, "Snapshots"));
            File.WriteAllText(Path.Combine(p.Folder, "Snapshots", snapshotID + ".snp"), snapshotname + "\n" + p.Sim.Save());
        }

        public string SaveSnapshot(Guid clientid, string projectname, string snapshotname, string snapshotID)
        {
            return Run(clientid, projectname, p => { Snapshot(p, snapshotname, snapshotID); return "OK"; });
        }

        public string LoadSnapshot(Guid clientid, string projectname, string filename)
        {
            return Run(clientid, projectname, p =>
            {
                p.Sim.Restore(string.Join("\n", Read(Path.Combine(p.Folder, "Snapshots", filename)).Skip(1)));
                return "OK";
            });
        }

        public string GetSnapshotsFromProjectName(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => JsonConvert.SerializeObject(Files(Path.Combine(p.Folder, "Snapshots"), "*.snp").Select(f => new { File = Path.GetFileName(f), Name = File.ReadLines(f).FirstOrDefault() })));
        }

        public string StartSnapshots(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => { p.AutoSnapshots = true; p.NextSnapshot = p.Sim.Time + 60; return "OK"; });
        }

        public string GetSequencersFromProjectName(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => JsonConvert.SerializeObject(Files(Path.Combine(p.Folder, "Sequences"), "*.seq").Select(Path.GetFileName)));
        }

        // The steps of a sequence file (Seconds,TagID,Value a line), due at start + seconds.
        private static List<Tuple<double, string, double>> Steps(Project p, string sequencefilename, double start)
        {
            return Read(Path.Combine(p.Folder, "Sequences", sequencefilename)).Where(line => line.Trim() != "").Select(line => line.Split(',')).Select(f =>
            {
                if (!p.Sim.Tags.ContainsKey(f[1]))
                {
                    throw new FormatException("Unknown tag: " + f[1]);
                }
                return Tuple.Create(start + double.Parse(f[0], CultureInfo.InvariantCulture), f[1], double.Parse(f[2], CultureInfo.InvariantCulture));
            }).ToList();
        }

        public string StartSequence(Guid clientid, string projectname, string sequencefilename)
        {
            return Run(clientid, projectname, p => { p.Steps.AddRange(Steps(p, sequencefilename, p.Sim.Time)); return "OK"; });
        }

        public string StartRecord(Guid clientid)
        {
            lock (clients)
            {
                if (!clients.ContainsKey(clientid))
                {
                    return Log(clientid, "StartRecord", null, "Unknown client: " + clientid);
                }
                clients[clientid] = true;
            }
            return Log(clientid, "StartRecord", null, "OK");
        }

        public string Replay(Guid clientid, string projectname, string sequencefilename)
        {
            return Run(clientid, projectname, p =>
            {
                p.Steps = Steps(p, sequencefilename, 0);
                p.Sim.Load(Path.Combine(p.Folder, "Tags.csv"));
                p.NextSnapshot = 60;
                return "OK";
            });
        }

        public string StartHistory(Guid clientid, string projectname, bool start)
        {
            return Run(clientid, projectname, p =>
            {
                p.HistoryFile = start ? Path.Combine(historyPath, p.Name + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv") : null;
                if (start)
                {
                    File.WriteAllText(p.HistoryFile, "Time," + string.Join(",", p.Sim.Tags.Keys) + "\n");
                }
                return "OK";
            });
        }

        public string GetHistoryList(Guid clientid)
        {
            return Log(clientid, "GetHistoryList", null, JsonConvert.SerializeObject(Files(historyPath, "*.csv").Select(Path.GetFileName)));
        }

        public string GetHistoryData(Guid clientid, string filename)
        {
            var file = Path.Combine(historyPath, filename);
            return Log(clientid, "GetHistoryData", null, File.Exists(file) ? File.ReadAllText(file) : "File not found: " + filename);
        }

        private static string Limit(Tag t)
        {
            return t.Value > t.High ? "High" : t.Value < t.Low ? "Low" : null;
        }

        // A tag back within its limits loses its acknowledgement.
        private static void Check(Project p)
        {
            p.Acknowledged.RemoveWhere(id => Limit(p.Sim.Tags[id]) == null);
        }

        private static IEnumerable<Tag> Alarms(Project p)
        {
            return p.Sim.Tags.Values.Where(t => p.AlarmsEnabled && Limit(t) != null);
        }

        public string Enabled(Guid clientid, string projectname, bool isenablealarm)
        {
            return Run(clientid, projectname, p => { p.AlarmsEnabled = isenablealarm; return "OK"; });
        }

        public string GetAllAlarm(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => JsonConvert.SerializeObject(Alarms(p).Select(t => new { Tag = t.ID, t.Value, Limit = Limit(t), Selected = p.Selected.Contains(t.ID), Acknowledged = p.Acknowledged.Contains(t.ID) })));
        }

        public string SelectAlarms(Guid clientid, string projectname, string alarmsinjson)
        {
            return Run(clientid, projectname, p => { p.Selected = new HashSet<string>(JsonConvert.DeserializeObject<string[]>(alarmsinjson)); return "OK"; });
        }

        public string AcknowledgeSelected(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => { p.Acknowledged.UnionWith(Alarms(p).Where(t => p.Selected.Contains(t.ID)).Select(t => t.ID)); return "OK"; });
        }

        public string AcknowledgeAll(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => { p.Acknowledged.UnionWith(Alarms(p).Select(t => t.ID)); return "OK"; });
        }

        public string GetPerformanceIndex(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p =>
            {
                var limited = p.Sim.Tags.Values.Where(t => t.Low != null || t.High != null).ToList();
                return (limited.Count == 0 ? 100 : 100.0 * limited.Count(t => Limit(t) == null) / limited.Count).ToString(CultureInfo.InvariantCulture);
            });
        }

        public string EnableWatchDog(Guid clientid, string projectname)
        {
            return Run(clientid, projectname, p => { p.Sim.WatchDog = true; return "OK"; });
        }
    }
}
