/*
 * Exercises LogSync against StandIn. The tests cover the field layout and quoting of a posted
 * record, and the single post made when there is no additional data. They also show how large data
 * is split into several posts that share one tid. Finally, they check the Failed status when the
 * service refuses the post or can't be reached. Each test reads back what StandIn.Received
 * captured and compares it with the returned CLSResponse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CLSCLientLibrary;
using Xunit;

namespace CLSClientLibrary.Tests
{
    public class LogSyncTests : Harness
    {
        [Fact]
        public async Task LogSync_PostsBasicFieldsWithAdditionalData()
        {
            await StartStandIn();
            var response = Create(ServiceContexts).LogSync("scen", "hello world", MessageType.Info,
                new Dictionary<string, string> { { "version", "1.0" } },
                new Dictionary<string, string> { { "step", "import" }, { "size", "a&b" } });

            Assert.Equal(Status.Succeeded, response.CLSStatus);
            var record = Assert.Single(StandIn.Received);
            Assert.Equal("/logs", record.Path);
            // Field values are quoted, but the token is posted bare, equal to Token.
            Assert.Equal("\"qbdt\"", record.Fields["appname"]);
            Assert.Equal(Token, record.Fields["token"]);
            Assert.Equal("\"hello world\"", record.Fields["message"]);
            Assert.Equal("\"1.0\"", record.Fields["version"]);
            // "a&b" arrives as one value, so the form body is encoded on the wire, while Payload
            // shows the raw text.
            Assert.Equal("\"a&b\"", record.Fields["size"]);
            // Payload order is appname, appcontext, scenario and message first, then the basic
            // entries, then the additional entries.
            Assert.StartsWith("appname=\"qbdt\"&appcontext=\"support\"&scenario=\"scen\"&message=\"hello world\"", response.Payload);
            Assert.EndsWith("&version=\"1.0\"&step=\"import\"&size=\"a&b\"", response.Payload);
        }

        [Fact]
        public async Task LogSync_NoAdditionalData_PostsBasicFieldsOnce()
        {
            await StartStandIn();
            // This overload takes no scenario, and the scenario is then posted as an empty quoted
            // string.
            var response = Create(ServiceContexts).LogSync("alone", MessageType.Warning, new Dictionary<string, string> { { "a", "1" } }, new Dictionary<string, string>());

            Assert.Equal(Status.Succeeded, response.CLSStatus);
            var record = Assert.Single(StandIn.Received);
            Assert.Equal("\"\"", record.Fields["scenario"]);
            Assert.Equal("\"1\"", record.Fields["a"]);
            Assert.EndsWith("&a=\"1\"", response.Payload);
        }

        [Fact]
        public async Task LogSync_SplitsLargeData_CutsOversizedItems_MovesOverflowingBasicEntries()
        {
            await StartStandIn();
            var service = Create(ServiceContexts);
            // Additional items of 2000, 2000 and 5000 characters go out as three posts, each
            // ending with one item. The 5000-character c is cut to end in "...", with a length
            // between 3000 and 4096.
            var response = service.LogSync("scen", "big", MessageType.Info, new Dictionary<string, string>(),
                new Dictionary<string, string> { { "a", new string('a', 2000) }, { "b", new string('b', 2000) }, { "c", new string('c', 5000) } });

            Assert.Equal(Status.Succeeded, response.CLSStatus);
            var records = StandIn.Received.ToList();
            Assert.Equal(3, records.Count);
            // All chunks share one tid and carry the same token, which ties them to a single
            // record.
            Assert.Single(records.Select(r => r.Fields["tid"]).Distinct());
            Assert.All(records, r => Assert.Equal(Token, r.Fields["token"]));
            Assert.Equal(new[] { "a", "b", "c" }, records.Select(r => r.Fields.Keys.Last()));
            string cut = records[2].Fields["c"];
            Assert.EndsWith("...\"", cut);
            Assert.InRange(cut.Length, 3000, 4096);
            // Payload still holds b in full, so it reflects the data before splitting.
            Assert.Contains(new string('b', 2000), response.Payload);

            StandIn.Received.Clear();
            // With two 3000-character basic entries, x is posted whole, while y overflows and is
            // cut with "...". Both still go in a single post.
            response = service.LogSync("scen", "overflow", MessageType.Info,
                new Dictionary<string, string> { { "x", new string('x', 3000) }, { "y", new string('y', 3000) } },
                new Dictionary<string, string>());

            Assert.Equal(Status.Succeeded, response.CLSStatus);
            var record = Assert.Single(StandIn.Received);
            Assert.Equal("\"" + new string('x', 3000) + "\"", record.Fields["x"]);
            Assert.EndsWith("...\"", record.Fields["y"]);

            StandIn.Received.Clear();
            // The 5000-character message is not cut: it arrives whole, although it is larger than
            // the limit that cut item c.
            response = service.LogSync("scen", new string('m', 5000), MessageType.Info, new Dictionary<string, string>(),
                new Dictionary<string, string> { { "after", "1" } });

            Assert.Equal(Status.Succeeded, response.CLSStatus);
            Assert.Equal("\"" + new string('m', 5000) + "\"", Assert.Single(StandIn.Received).Fields["message"]);
        }

        [Fact]
        public async Task LogSync_RefusedOrUnreachableService_Fails()
        {
            // StandIn demands an X-Api-Key header that these settings never send, so it answers
            // 401. The post is received, yet LogSync reports Failed.
            await StartStandIn("--header", "X-Api-Key", "--value", "secret");
            var service = Create(ServiceContexts);
            var additional = new Dictionary<string, string> { { "step", "1" } };
            Assert.Equal(Status.Failed, service.LogSync("refused", MessageType.Info, new Dictionary<string, string>(), additional).CLSStatus);
            Assert.Single(StandIn.Received);

            // Binding to port 0 and stopping again yields a port that is most likely unused.
            // Pointing the default proxy there makes the library's next connections fail.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int freePort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", freePort);
            Assert.Equal(Status.Failed, service.LogSync("unreachable", MessageType.Info, new Dictionary<string, string>(), additional).CLSStatus);

            // LogAsync reports the unreachable service through its callback as Failed.
            var (response, _) = await Callback(callBack => service.LogAsync("unreachable", MessageType.Info, new Dictionary<string, string>(), additional, callBack));
            Assert.Equal(Status.Failed, response.CLSStatus);
        }
    }
}
