using BelneLia.AspenOperatorTraining.ServiceWrapper;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IO;
using System.ServiceModel.Web;

namespace BelneLia.AspenOperatorTraining.Service
{
    /// <summary>
    /// WCF contract for the web endpoints. Operations marked Wrapped use WebInvoke's default POST.
    /// Their body must carry each argument as a member named after its parameter, so renaming a
    /// parameter changes what clients must send.
    /// </summary>
    [ServiceContract]
    public interface IAOTConnectService
    {
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string RunCommand(string cmdname, string arg);

        /// <summary>
        /// GET operations bind query variables to parameters by name, so a template variable and
        /// its parameter must be renamed together. The id value is parsed as a Guid before the
        /// method runs, and a malformed id fails the request.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetAOTProject?id={clientid}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        List<string> GetAOTProject(Guid clientid);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "OpenAOTProject?id={clientid}&proj={projectname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string OpenAOTProject(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "IsIntegratorRunning?id={clientid}&proj={projectname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string IsIntegratorRunning(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "StopIntegrator?id={clientid}&proj={projectname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string StopIntegrator(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "StartIntegrator?id={clientid}&proj={projectname}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]

        string StartIntegrator(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string SetSpeed(Guid clientid, string projectname, double speed);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string SaveSnapshot(Guid clientid, string projectname, string snapshotname, string snapshotID);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string LoadSnapshot(Guid clientid, string projectname, string filename);

        string ExecuteNextStep(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string StartSnapshots(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string StartSequence(Guid clientid, string projectname, string sequencefilename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string Replay(Guid clientid, string projectname, string sequencefilename);
        string StartOPCServer(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string EnableWatchDog(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string StartHistory(Guid clientid, string projectname, bool start);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string Enabled(Guid clientid, string projectname, bool isenablealarm);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string AcknowledgeSelected(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string AcknowledgeAll(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string CloseRuntimeProject(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetHistoryList(Guid clientid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetHistoryData(Guid clientid, string filename);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetPerformanceIndex(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetAllAlarm(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string SelectAlarms(Guid clientid, string projectname, string alarmsinjson);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetSnapshotsFromProjectName(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetSequencersFromProjectName(Guid clientid, string projectname);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Guid ApplyClientID();

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string StartRecord(Guid clientid);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string CloseAllProjects();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetRunningProjectsState?id={clientid}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetRunningProjectsState(Guid clientid);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "Test", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string Test();

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetLog?id={clientid}&para={parameter}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetLog(Guid clientid, string parameter);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetRunningProjectData?id={clientid}&proj={filename}", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetRunningProjectData(Guid clientid, string filename);

        /// <summary>
        /// The Stream becomes the raw response body with no JSON wrapping, and WCF closes it after
        /// sending.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetImage?id={clientid}&proj={filename}&image={imagename}&subp={subProjectName}")]
        Stream GetImage(Guid clientid, string filename, string imagename, string subProjectName);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetVariableValues?id={clientid}&proj={projectName}&tagsID={tagsID}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetVariableValues(Guid clientid, string projectName, string tagsID);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "GetProjectState?id={clientid}&proj={projectName}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string GetProjectState(Guid clientid, string projectName);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "SetRunningTagData?id={clientid}&proj={filename}&tagID={tagID}&tagValue={tagValue}", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string SetRunningTagData(Guid clientid, string filename, string tagID, object tagValue);
    }

    /// <summary>
    /// WCF can build a new instance of this class per call or session, so shared state is kept in
    /// the static Wrapper rather than in instance fields.
    /// </summary>
    public class AOTConnectService : IAOTConnectService
    {
        /// <summary>
        /// Runs for every instance WCF creates, so every response gets the CORS header.
        /// WebOperationContext.Current is only set inside a web operation, so constructing this
        /// class anywhere else throws a NullReferenceException.
        /// </summary>
        public AOTConnectService()
        {
            WebOperationContext.Current.OutgoingResponse.Headers.Add("Access-Control-Allow-Origin", "*");
            // Builds and initializes a wrapper only when AOTService.Start has not already set one.
            if (Wrapper == null)
            {
                Wrapper = new AOTWrapper();
                Wrapper.Initialize();
            }
        }
        /// <summary>
        /// Re-initializes the one wrapper that every client and instance shares.
        /// </summary>
        public void Initialize()
        {
            Wrapper.Initialize();
        }
        /// <summary>
        /// Static, so a single wrapper serves all clients. AOTService.Start replaces it on each
        /// start.
        /// </summary>
        public static AOTWrapper Wrapper { get; set; }

        /// <summary>
        /// A null or empty wrapper result is returned as "hello", so callers never receive an empty
        /// string.
        /// </summary>
        public string RunCommand(string cmdname, string arg)
        {
            var result = Wrapper.RunCommand(cmdname, arg);
            if (String.IsNullOrEmpty(result))
                return "hello";
            else
                return result;
        }

        /// <summary>
        /// This and the operations below pass their arguments unchanged to the shared Wrapper and
        /// return its result. Nothing here catches its exceptions.
        /// </summary>
        public List<string> GetAOTProject(Guid clientid)
        {
            return Wrapper.GetAOTProject(clientid);
        }

        public string OpenAOTProject(Guid clientid, string projectname)
        {
            return Wrapper.OpenAOTProject(clientid, projectname);
        }

        public string IsIntegratorRunning(Guid clientid, string projectname)
        {
            return Wrapper.IsIntegratorRunning(clientid, projectname);
        }

        public string StopIntegrator(Guid clientid, string projectname)
        {
            return Wrapper.StopIntegrator(clientid, projectname);
        }

        public string StartIntegrator(Guid clientid, string projectname)
        {
            return Wrapper.StartIntegrator(clientid, projectname);
        }

        public string SetSpeed(Guid clientid, string projectname, double speed)
        {
            return Wrapper.SetSpeed(clientid, projectname, speed);
        }

        public string SaveSnapshot(Guid clientid, string projectname, string snapshotname,string snapshotID)
        {
            return Wrapper.SaveSnapshot(clientid, projectname, snapshotname,snapshotID);
        }
        public string LoadSnapshot(Guid clientid, string projectname, string filename)
        {
            return Wrapper.LoadSnapshot(clientid, projectname, filename);
        }
        public string ExecuteNextStep(Guid clientid, string projectname)
        {
            throw new NotImplementedException();
        }

        public string StartSnapshots(Guid clientid, string projectname)
        {
            return Wrapper.StartSnapshots(clientid, projectname);
        }

        public string StartSequence(Guid clientid, string projectname, string sequencefilename)
        {
            return Wrapper.StartSequence(clientid, projectname, sequencefilename);
        }

        public string Replay(Guid clientid, string projectname, string sequencefilename)
        {
            return Wrapper.Replay(clientid, projectname, sequencefilename);
        }

        public string StartOPCServer(Guid clientid, string projectname)
        {
            throw new NotImplementedException();
        }

        public string EnableWatchDog(Guid clientid, string projectname)
        {
            return Wrapper.EnableWatchDog(clientid, projectname);
        }

        public string StartHistory(Guid clientid, string projectname, bool start)
        {
            return Wrapper.StartHistory(clientid, projectname, start);
        }

        public string GetHistoryList(Guid clientid)
        {
            return Wrapper.GetHistoryList(clientid);
        }

        public string Enabled(Guid clientid, string projectname, bool isenablealarm)
        {
            return Wrapper.Enabled(clientid, projectname, isenablealarm);
        }

        public string AcknowledgeSelected(Guid clientid, string projectname)
        {
            return Wrapper.AcknowledgeSelected(clientid, projectname);
        }

        public string AcknowledgeAll(Guid clientid, string projectname)
        {
            return Wrapper.AcknowledgeAll(clientid, projectname);
        }

        public string CloseRuntimeProject(Guid clientid, string projectname)
        {
            return Wrapper.CloseRuntimeProject(clientid, projectname);
        }

        public string GetHistoryData(Guid clientid, string filename)
        {
            return Wrapper.GetHistoryData(clientid, filename);
        }

        public string GetPerformanceIndex(Guid clientid, string projectname)
        {
            return Wrapper.GetPerformanceIndex(clientid, projectname);
        }

        public string GetAllAlarm(Guid clientid, string projectname)
        {
            return Wrapper.GetAllAlarm(clientid, projectname);
        }

        public string SelectAlarms(Guid clientid, string projectname, string alarmsinjson)
        {
            return Wrapper.SelectAlarms(clientid, projectname, alarmsinjson);
        }

        public string GetSnapshotsFromProjectName(Guid clientid, string projectname)
        {
            return Wrapper.GetSnapshotsFromProjectName(clientid, projectname);
        }

        public string GetSequencersFromProjectName(Guid clientid, string projectname)
        {
            return Wrapper.GetSequencersFromProjectName(clientid, projectname);
        }

        public Guid ApplyClientID()
        {
            return Wrapper.ApplyClientID();
        }

        public string StartRecord(Guid clientid)
        {
            return Wrapper.StartRecord(clientid);
        }

        public string CloseAllProjects()
        {
            return Wrapper.CloseAllProjects();
        }

        public string GetRunningProjectsState(Guid clientid)
        {
            return Wrapper.GetRunningProjectsState(clientid);
        }

        /// <summary>
        /// Returns a constant without calling the wrapper, which makes it usable to check that the
        /// endpoint is reachable.
        /// </summary>
        public string Test()
        {
            return "Good";
        }

        public string GetLog(Guid clientid, string parameter)
        {
            return Wrapper.GetLog(clientid, parameter);
        }

        public string GetRunningProjectData(Guid clientid, string filename)
        {
            return Wrapper.GetRunningProjectData(clientid, filename);
        }

        public Stream GetImage(Guid clientid, string filename, string imagename, string subProjectName)
        {
            return Wrapper.GetImage(clientid, filename, imagename, subProjectName);
        }

        public string GetVariableValues(Guid clientid, string projectName, string tagsID)
        {
            return Wrapper.GetVariableValues(clientid, projectName, tagsID);
        }

        public string GetProjectState(Guid clientid, string projectname)
        {
            return Wrapper.GetProjectState(clientid, projectname);
        }

        public string SetRunningTagData(Guid clientid, string filename, string tagID, object tagValue)
        {
            return Wrapper.SetRunningTagData(clientid, filename, tagID, tagValue);
        }
    }
}
