using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using BelneLia.AspenOperatorTraining.Service;
using BelneLia.AspenOperatorTraining.ServiceWrapper;
using Newtonsoft.Json.Linq;
using Xunit;

public class ServiceTests
{
    private static AOTService service = Start();
    private AOTWrapper w = AOTConnectService.Wrapper;
    private Guid id;
    private string p = Guid.NewGuid().ToString("N");

    public ServiceTests()
    {
        id = w.ApplyClientID();
        Write("Tags.csv", "A,1,0,10\nB,5,,8\nC,2\n");
        Assert.Equal("OK", w.OpenAOTProject(id, p));
    }

    private static AOTService Start()
    {
        var started = new AOTService();
        started.Start();
        // Under Mono the thread pool runs no timer for a while after a ServiceHost opens: wait for ten ticks.
        var ticks = new SemaphoreSlim(0);
        using (new Timer(state => ticks.Release(), null, 100, 100))
        {
            for (var i = 0; i < 10; i++)
            {
                ticks.Wait();
            }
        }
        return started;
    }

    private void Write(string file, string text)
    {
        var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Projects", p, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // Runs the integrator at speed 100 until the simulated time passes the seconds (ten real seconds at most).
    private void Run(double seconds)
    {
        w.SetSpeed(id, p, 100);
        w.StartIntegrator(id, p);
        for (var i = 0; i < 100 && (double)State()["Time"] < seconds; i++)
        {
            Thread.Sleep(100);
        }
        w.StopIntegrator(id, p);
    }

    private JToken State()
    {
        return JToken.Parse(w.GetProjectState(id, p));
    }

    private string History()
    {
        return w.GetHistoryData(id, JArray.Parse(w.GetHistoryList(id)).Select(f => (string)f).Single(f => f.StartsWith(p)));
    }

    private string Values()
    {
        return w.GetVariableValues(id, p, "A,B");
    }

    [Fact]
    public void ServesHttpUntilClosed()
    {
        var web = new WebClient();
        var url = "http://localhost:11081/AOTConnectService/";
        Assert.Equal("{\"TestResult\":\"Good\"}", web.DownloadString(url + "Test"));
        Assert.Equal("*", web.ResponseHeaders["Access-Control-Allow-Origin"]);
        web.Headers[HttpRequestHeader.ContentType] = "application/json";
        var client = Guid.Parse(XElement.Parse(web.UploadString(url + "ApplyClientID", "{}")).Value);
        Assert.Contains("\"Sample\"", web.DownloadString(url + "GetAOTProject?id=" + client));
        Assert.Contains("ConnectionId", web.DownloadString("http://localhost:11080/signalr/negotiate"));
        service.Close();
        Assert.Throws<WebException>(() => web.DownloadString(url + "Test"));
    }

    [Fact]
    public void ListsAndOpensProjects()
    {
        Assert.Contains(p, w.GetAOTProject(id));
        w.SetRunningTagData(id, p, "A", "4");
        Assert.Equal("OK", w.OpenAOTProject(id, p));
        Assert.Equal("{\"A\":4.0,\"B\":5.0}", Values());
        Assert.Equal("Unknown project: none", w.OpenAOTProject(id, "none"));
        Assert.Equal("Unknown project: none", w.StartIntegrator(id, "none"));
    }

    [Fact]
    public void IntegratorAdvancesTimeBySpeed()
    {
        Assert.Equal("Speed must be above 0", w.SetSpeed(id, p, 0));
        w.StartIntegrator(id, p);
        Assert.Equal("True", w.IsIntegratorRunning(id, p));
        Run(30);
        var time = (double)State()["Time"];
        Assert.True(time >= 30);
        Thread.Sleep(200);
        Assert.Equal(time, (double)State()["Time"]);
        Assert.Equal("False", w.IsIntegratorRunning(id, p));
    }

    [Fact]
    public void ReadsAndWritesTags()
    {
        Assert.Equal("OK", w.SetRunningTagData(id, p, "A", "3.5"));
        Assert.Equal("Unknown tag: X", w.SetRunningTagData(id, p, "X", "1"));
        Assert.Equal("Bad value: abc", w.SetRunningTagData(id, p, "A", "abc"));
        Assert.Equal("{\"A\":3.5,\"X\":null}", w.GetVariableValues(id, p, "A,X"));
        Assert.Equal("{\"ID\":\"B\",\"Value\":5.0,\"Low\":null,\"High\":8.0}", JArray.Parse(w.GetRunningProjectData(id, p))[1].ToString(0));
    }

    [Fact]
    public void StateShowsWatchDog()
    {
        Assert.False((bool)State()["WatchDog"]);
        w.EnableWatchDog(id, p);
        Assert.Contains(JToken.Parse(w.GetRunningProjectsState(id)), s => (string)s["Name"] == p && (bool)s["WatchDog"]);
    }

    [Fact]
    public void ServesImages()
    {
        Write("Main/pic.png", "png");
        Assert.Equal("png", new StreamReader(w.GetImage(id, p, "pic.png", "Main")).ReadToEnd());
        Assert.Null(w.GetImage(id, p, "none.png", "Main"));
    }

    [Fact]
    public void LogsEachClientsActions()
    {
        w.StartIntegrator(w.ApplyClientID(), p);
        w.StopIntegrator(id, p);
        Assert.EndsWith("StopIntegrator " + p + " OK", (string)JArray.Parse(w.GetLog(id, "Integrator")).Single());
        Assert.Equal(3, JArray.Parse(w.GetLog(id, "")).Count);
    }

    [Fact]
    public void RunsCommands()
    {
        Assert.Equal("hi\n", w.RunCommand("echo", "hi"));
        Assert.StartsWith("Cannot run none: ", w.RunCommand("none", ""));
    }

    [Fact]
    public void ClosesProjects()
    {
        w.StartHistory(id, p, true);
        w.StartIntegrator(id, p);
        Assert.Equal("OK", w.CloseRuntimeProject(id, p));
        var history = History();
        Thread.Sleep(300);
        Assert.Equal(history, History());
        Assert.Equal("Project not open: " + p, w.IsIntegratorRunning(id, p));
        w.OpenAOTProject(id, p);
        Assert.Equal("OK", w.CloseAllProjects());
        Assert.Equal("[]", w.GetRunningProjectsState(id));
    }

    [Fact]
    public void SavesAndLoadsSnapshots()
    {
        Run(20);
        var time = (double)State()["Time"];
        w.SaveSnapshot(id, p, "First", "s1");
        w.SetRunningTagData(id, p, "A", "9");
        Run(40);
        Assert.Equal("OK", w.LoadSnapshot(id, p, "s1.snp"));
        Assert.Equal("{\"A\":1.0,\"B\":5.0}", Values());
        Assert.Equal(time, (double)State()["Time"]);
        Assert.Equal("[{\"File\":\"s1.snp\",\"Name\":\"First\"}]", w.GetSnapshotsFromProjectName(id, p));
        Assert.Equal("File not found: s2.snp", w.LoadSnapshot(id, p, "s2.snp"));
    }

    [Fact]
    public void TakesAutomaticSnapshots()
    {
        w.StartSnapshots(id, p);
        Run(300);
        Assert.True(JArray.Parse(w.GetSnapshotsFromProjectName(id, p)).Count(s => ((string)s["File"]).StartsWith("Auto_")) >= 2);
    }

    [Fact]
    public void RunsSequences()
    {
        Write("Sequences/s.seq", "1,A,7\n50,B,3\n");
        Assert.Equal("[\"s.seq\"]", w.GetSequencersFromProjectName(id, p));
        Run(30);
        w.StartSequence(id, p, "s.seq");
        Run(60);
        Assert.Equal("{\"A\":7.0,\"B\":5.0}", Values());
        Assert.Equal("File not found: t.seq", w.StartSequence(id, p, "t.seq"));
        Write("Sequences/t.seq", "1,X,1\n");
        Assert.Equal("Unknown tag: X", w.StartSequence(id, p, "t.seq"));
    }

    [Fact]
    public void ReplaysARecording()
    {
        Assert.StartsWith("Unknown client: ", w.StartRecord(Guid.NewGuid()));
        w.StartRecord(id);
        Run(30);
        w.SetRunningTagData(id, p, "A", "6");
        Assert.Equal("OK", w.Replay(id, p, "Record_" + id + ".seq"));
        Assert.Equal("{\"A\":1.0,\"B\":5.0}", Values());
        Assert.Equal(0, (double)State()["Time"]);
        Run(100);
        Assert.Equal("{\"A\":6.0,\"B\":5.0}", Values());
    }

    [Fact]
    public void WritesHistory()
    {
        w.StartHistory(id, p, true);
        Run(30);
        w.StartHistory(id, p, false);
        var lines = History().Split('\n');
        Assert.Equal("Time,A,B,C", lines[0]);
        Assert.EndsWith(",1,5,2", lines[1]);
        Assert.Equal("File not found: none.csv", w.GetHistoryData(id, "none.csv"));
    }

    [Fact]
    public void RaisesAndAcknowledgesAlarms()
    {
        Func<string> alarms = () => string.Join(";", JArray.Parse(w.GetAllAlarm(id, p)).Select(a => string.Join(" ", a.Values())));
        w.SetRunningTagData(id, p, "A", "11");
        w.SetRunningTagData(id, p, "B", "9");
        Assert.Equal("", alarms());
        w.Enabled(id, p, true);
        w.SelectAlarms(id, p, "[\"A\"]");
        Assert.NotEqual("OK", w.SelectAlarms(id, p, "A"));
        w.AcknowledgeSelected(id, p);
        Assert.Equal("A 11 High True True;B 9 High False False", alarms());
        w.AcknowledgeAll(id, p);
        w.SetRunningTagData(id, p, "A", "5");
        w.SetRunningTagData(id, p, "A", "-1");
        Assert.Equal("A -1 Low True False;B 9 High False True", alarms());
    }

    [Fact]
    public void GivesPerformanceIndex()
    {
        w.SetRunningTagData(id, p, "A", "11");
        Assert.Equal("50", w.GetPerformanceIndex(id, p));
        p = Guid.NewGuid().ToString("N");
        Write("Tags.csv", "C,2\n");
        w.OpenAOTProject(id, p);
        Assert.Equal("100", w.GetPerformanceIndex(id, p));
    }
}
