// Stand-in for the SystemStartSequencer service, which is another program and not part of this library.
// It launches nothing: it answers the calls that the example makes and prints the command line it would launch with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SystemStartSequencerService;

namespace Stubs {
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SystemStartSequencerStandIn : ISystemStartSequencer {
        readonly Dictionary<string, Progress> progresses = new Dictionary<string, Progress>();

        static ISystemStartSequencerCallback Caller {
            get { return OperationContext.Current.GetCallbackChannel<ISystemStartSequencerCallback>(); }
        }

        public void Ping(string appName, bool is64BitProcess) {
            Caller.Reply(appName);
        }

        public void StartProgress(string appId, bool is64BitProcess, int percent) {
            progresses[appId] = new Progress(percent < 100 ? ProgressStatus.Starting : ProgressStatus.Started, percent);
            Caller.DetailedProgress(new DetailedProgressEventArgs(progresses));
            Caller.TotalStartupProgress((int)progresses.Values.Average(p => p.ProgressPercent));
        }

        public void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs) {
            var args = launchArgs.Where(a => a.Action == CommandLineArgAction.Set).Select(a => a.Arg);
            Console.WriteLine("Launch: " + string.Join(" ", new[] { appIdToStart, CommandLineArgs.StartedBySystemStartSequencerArg }.Concat(args)));
        }

        public void RequestCompleteStackDump() {
            Caller.PrintStacktraceToLogfile();
        }

        public void RequestExit(bool isRemote) {
            Caller.BeginClose();
            Caller.Close();
        }

        public void PingGui(string appName) { }
        public void FlagError(string appName, string ex) { }
        public void RequestFullMemoryDump(string appName) { }
        public void RequestGcDump(string appName) { }
        public void RequestExitAndShutdown(bool isRemote) { }
        public void RequestRestart(string appId, string reason) { }
        public void CloseProgress(string appId, bool is64BitProcess, int percent) { }
        public void InformLocalInformationEndpoint(string appId, string localInformationEndpoint) { }
        public void RequestLocalEndpoints(string appId) { }
        public void AddConnectedRemoteClient(string ipAddress, int slot) { }
        public void RemoveConnectedRemoteClient(string ipAddress) { }
        public void StopApp(string callingAppId, string appIdToStop) { }
        public void BringAppToFront(string callingAppId, string appIdToBringToFront) { }
        public void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgActionToTake) { }
        public void ResetWindowAttributes(string callingAppId, string targetedAppId) { }
        public void InformStackDumping(string callingAppId, bool dumping) { }
    }
}
