/*
 * Defines the duplex WCF contracts between a start sequencer service and the applications it
 * launches. Applications call the service to report liveness, progress and errors, to request
 * dumps, exits and restarts, and to start, stop or adjust other applications. The service answers
 * through the callback contract on the same channel. Per-application progress travels as a
 * dictionary of Progress values keyed by a string, and launch arguments are built from the
 * CommandLineArgs constants with Set or Remove actions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;

namespace SystemStartSequencerService {
    internal class AssemblyInfoAttribute : Attribute {
        /// <summary>
        /// The string argument is accepted and discarded, so the attribute carries no data.
        /// </summary>
        public AssemblyInfoAttribute(string str) { }
    }
}

namespace PRIRORA.SystemStartSequencerService {
    /// <summary>
    /// Sends the correct sequence of commands to the applications that need to be launched on host start
    /// </summary>
    [ServiceContract(Namespace = "http://PrivoLin.Controller",
                     Name = "TheSystemStartSequencer",
                     CallbackContract = typeof(ISystemStartSequencerCallback))]
    public interface ISystemStartSequencer {
        [OperationContract(IsOneWay = true)] void Ping(string appName, bool is64BitProcess);
        [OperationContract(IsOneWay = true)] void PingGui(string appName);
        [OperationContract(IsOneWay = true)] void StartProgress(string appId, bool is64BitProcess, int percent);
        [OperationContract(IsOneWay = true)] void FlagError(string appName, string ex);
        [OperationContract(IsOneWay = true)] void RequestFullMemoryDump(string appName);
        [OperationContract(IsOneWay = true)] void RequestGcDump(string appName);
        /// <summary>
        /// This is the only request-reply operation, so the caller blocks until the service returns
        /// and sees any fault it raises. The one-way calls return once the message is sent.
        /// </summary>
        [OperationContract(IsOneWay = false)] void RequestCompleteStackDump();
        [OperationContract(IsOneWay = true)] void RequestExit(bool isRemote);
        [OperationContract(IsOneWay = true)] void RequestExitAndShutdown(bool isRemote);
        [OperationContract(IsOneWay = true)] void RequestRestart(string appId, string reason);
        [OperationContract(IsOneWay = true)] void CloseProgress(string appId, bool is64BitProcess, int percent);
        [OperationContract(IsOneWay = true)] void InformLocalInformationEndpoint(string appId, string localInformationEndpoint);
        [OperationContract(IsOneWay = true)] void RequestLocalEndpoints(string appId);
        [OperationContract(IsOneWay = true)] void AddConnectedRemoteClient(string ipAddress, int slot);
        [OperationContract(IsOneWay = true)] void RemoveConnectedRemoteClient(string ipAddress);
        /// <summary>
        /// Each pair in launchArgs says whether its argument is set or removed for the launched
        /// application.
        /// </summary>
        [OperationContract(IsOneWay = true)] void StartApp(string callingAppId, string appIdToStart, List<CommandLineArgAndActionPair> launchArgs );
        [OperationContract(IsOneWay = true)] void StopApp(string callingAppId, string appIdToStop);
        [OperationContract(IsOneWay = true)] void BringAppToFront(string callingAppId, string appIdToBringToFront);
        [OperationContract(IsOneWay = true)] void ModifyAppCommandLineArg(string callingAppId, string targetedAppId, string commandLineArg, CommandLineArgAction commandLineArgActionToTake);
        [OperationContract(IsOneWay = true)] void ResetWindowAttributes(string callingAppId, string targetedAppId);
        [OperationContract(IsOneWay = true)] void InformStackDumping(string callingAppId, bool dumping);
    }

    /// <summary>
    /// The setters are private, but DataContractSerializer fills DataMember properties directly and
    /// does not run this constructor when deserializing.
    /// </summary>
    [DataContract]
    public class Progress
    {
        public Progress(ProgressStatus status, int progressPercent) {
            Status = status;
            ProgressPercent = progressPercent;
        }

        [DataMember]
        public ProgressStatus Status { get; private set; }

        [DataMember]
        public int ProgressPercent { get; private set; }
    }

    [DataContract]
    public class DetailedProgressEventArgs : EventArgs {
        public DetailedProgressEventArgs(Dictionary<string, Progress> progresses) {
            Progresses = progresses;
        }

        [DataMember]
        public Dictionary<string, Progress> Progresses { get; private set; }

        /// <summary>
        /// Builds one brace group per entry, with the status written straight before the percent
        /// and no separator. For example, key "A" with Started and 100 gives "Progress info: [{A:
        /// Started100%}]". An empty dictionary gives "Progress info: []", and a null dictionary
        /// gives the fixed message.
        /// </summary>
        public override string ToString() {
            if( Progresses == null ) {
                return "No progress information!";
            }

            var sb = new StringBuilder("Progress info: [");

            foreach( var pair in Progresses ) {
                sb.Append("{").Append(pair.Key).Append(": ").Append(pair.Value.Status).Append(pair.Value.ProgressPercent).Append("%}");
            }

            sb.Append("]");

            return sb.ToString();
        }
    }

    public enum CommandLineArgAction {
        Set,
        Remove
    }

    /// <summary>
    /// Has no DataContract attribute, so its public fields are serialized as they are. Because Set
    /// is the first enum member, a default-initialized pair has Action Set.
    /// </summary>
    public struct CommandLineArgAndActionPair {
        public string Arg;
        public CommandLineArgAction Action;
    }

    public struct CommandLineArgs {
        public const string StartedBySystemStartSequencerArg = "-ssss";
        /// <summary>
        /// The name ends in a colon, so any value has to be joined to it directly, as in
        /// "-appInstanceNum:2".
        /// </summary>
        public const string AppInstanceNumArg = "-appInstanceNum:";
        public const string MinimisedArg = "-minimised";
        public const string RestoreWindowArg = "-restoreWindow";
        public const string RestartedArg = "-R";
    }

    /// <summary>
    /// Every application must implement this interface in order to receive calls from the SystemStartSequencer service
    /// </summary>
    [ServiceContract]
    public interface ISystemStartSequencerCallback {
        /// <summary>
        /// Every callback is one-way, so the service does not wait for an application to process
        /// it.
        /// </summary>
        [OperationContract(IsOneWay = true)] void Reply(string appName);
        [OperationContract(IsOneWay = true)] void Close();
        [OperationContract(IsOneWay = true)] void PrintStacktraceToLogfile();
        [OperationContract(IsOneWay = true)] void BeginClose();
        [OperationContract(IsOneWay = true)] void ForceGarbageCollection();
        [OperationContract(IsOneWay = true)] void TotalStartupProgress(int progressPercent);
        [OperationContract(IsOneWay = true)] void InformLocalEndpoints(List<string> localEndpoints);
        [OperationContract(IsOneWay = true)] void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs);
        [OperationContract(IsOneWay = true)] void BringToFront();
        [OperationContract(IsOneWay = true)] void ResetWindowAttributes();
    }

    /// <summary>
    /// Underlying values run from Starting = 0 to Closed = 3 in declaration order. Reordering the
    /// members changes those numbers.
    /// </summary>
    public enum ProgressStatus {
        // ReSharper disable AssignNullToNotNullAttribute
        Starting,
        Started,
        Closing,
        Closed
        // ReSharper restore AssignNullToNotNullAttribute
    }
}
