/*
 * Uses xUnit to check that WCF reads ISystemStartSequencer with the expected name, namespace,
 * callback type and one-way flags. It also checks that DetailedProgressEventArgs survives a
 * DataContractSerializer round trip through a memory stream and formats its text as expected.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using PRIRORA.SystemStartSequencerService;
using Xunit;

namespace SystemStartSequencer.Tests {
    public class ContractTests {
        [Fact]
        public void ServiceContractIsReadByWcfAsDeclared() {
            var contract = ContractDescription.GetContract(typeof(ISystemStartSequencer));

            Assert.Equal("TheSystemStartSequencer", contract.Name);
            Assert.Equal("http://PrivoLin.Controller", contract.Namespace);
            Assert.Equal(typeof(ISystemStartSequencerCallback), contract.CallbackContractType);
            foreach( var operation in contract.Operations ) {
                // Every operation must be one-way except RequestCompleteStackDump, which is
                // request-reply, so that call waits for the service's answer.
                Assert.Equal(operation.Name != "RequestCompleteStackDump", operation.IsOneWay);
            }
        }

        [Fact]
        public void DetailedProgressSurvivesTheWireAndPrintsEachApp() {
            var sent = new DetailedProgressEventArgs(new Dictionary<string, Progress> {
                { "A", new Progress(ProgressStatus.Starting, 40) },
                { "B", new Progress(ProgressStatus.Started, 100) }
            });
            var serializer = new DataContractSerializer(typeof(DetailedProgressEventArgs));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, sent);
            // Rewinding is needed, since after WriteObject the stream position sits at the end and
            // ReadObject would find nothing.
            stream.Position = 0;

            var received = (DetailedProgressEventArgs)serializer.ReadObject(stream);

            // Expects entries in insertion order A then B after deserialization, each rendered as
            // key, status and percent.
            Assert.Equal(new[] { "A:Starting:40", "B:Started:100" },
                         received.Progresses.Select(p => p.Key + ":" + p.Value.Status + ":" + p.Value.ProgressPercent));
            Assert.Equal("Progress info: [{A: Starting40%}{B: Started100%}]", received.ToString());
            // A null dictionary yields a fixed fallback text rather than an exception.
            Assert.Equal("No progress information!", new DetailedProgressEventArgs(null).ToString());
        }
    }
}
