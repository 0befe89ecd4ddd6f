using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using PRIRORA.SystemStartSequencerService;
using Stubs;

namespace Example {
    /// <summary>
    /// Callback side of the duplex contract: every callback is printed to the console, and only
    /// Close also signals the main thread.
    /// </summary>
    class Application : ISystemStartSequencerCallback {
        /// <summary>
        /// Starts unset, so Main's WaitOne blocks for as long as no Close callback arrives.
        /// </summary>
        public readonly ManualResetEvent Closed = new ManualResetEvent(false);

        public void Reply(string appName) { Console.WriteLine("Reply: " + appName); }
        public void Close() { Console.WriteLine("Close"); Closed.Set(); }
        public void PrintStacktraceToLogfile() { Console.WriteLine("PrintStacktraceToLogfile"); }
        public void BeginClose() { Console.WriteLine("BeginClose"); }
        public void ForceGarbageCollection() { Console.WriteLine("ForceGarbageCollection"); }
        public void TotalStartupProgress(int progressPercent) { Console.WriteLine("TotalStartupProgress: " + progressPercent + "%"); }
        public void InformLocalEndpoints(List<string> localEndpoints) { Console.WriteLine("InformLocalEndpoints: " + string.Join(" ", localEndpoints)); }
        public void DetailedProgress(DetailedProgressEventArgs detailedProgressEventArgs) { Console.WriteLine("DetailedProgress: " + detailedProgressEventArgs); }
        public void BringToFront() { Console.WriteLine("BringToFront"); }
        public void ResetWindowAttributes() { Console.WriteLine("ResetWindowAttributes"); }
    }

    static class Program {
        const string Address = "net.tcp://localhost:8731/SystemStartSequencer";

        static int Main(string[] args) {
            // At least one name is required, because args[0] is used below as both caller and app
            // to start.
            if( args.Length == 0 ) {
                Console.WriteLine("usage: Example.exe APP_NAME...");
                return 1;
            }

            // One binding object serves both host and client, so their security mode and transport
            // agree.
            var binding = new NetTcpBinding(SecurityMode.None);
            // Passing an instance rather than a type makes WCF require the service to run as a
            // single instance.
            var host = new ServiceHost(new SystemStartSequencerStandIn());
            host.AddServiceEndpoint(typeof(ISystemStartSequencer), binding, Address);
            // The host must be listening before the client channel makes its first call.
            host.Open();

            var application = new Application();
            // Service callbacks on this channel are dispatched to the application object.
            var factory = new DuplexChannelFactory<ISystemStartSequencer>(application, binding, Address);
            var service = factory.CreateChannel();

            foreach( var appName in args ) {
                service.Ping(appName, Environment.Is64BitProcess);
                // Reporting 50 and then 100 moves each app from Starting to Started; with two
                // names the second name's 50 gives an average total of 75.
                service.StartProgress(appName, Environment.Is64BitProcess, 50);
                service.StartProgress(appName, Environment.Is64BitProcess, 100);
            }
            service.StartApp(args[0], args[0], new List<CommandLineArgAndActionPair> {
                new CommandLineArgAndActionPair { Arg = CommandLineArgs.MinimisedArg, Action = CommandLineArgAction.Set },
                new CommandLineArgAndActionPair { Arg = CommandLineArgs.RestoreWindowArg, Action = CommandLineArgAction.Remove }
            });
            service.RequestCompleteStackDump();
            // The exit request is answered through BeginClose and then Close, and the second of
            // these releases the wait below.
            service.RequestExit(false);

            // Waiting here keeps the host open until the Close callback has arrived.
            application.Closed.WaitOne();
            // Mono's duplex channel Close waits for one more callback, which never comes; Abort closes it at once
            ((IClientChannel)service).Abort();
            // The client side is shut down before the host, so no call is left pending on a closed
            // service.
            factory.Close();
            host.Close();
            return 0;
        }
    }
}
