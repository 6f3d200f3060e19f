/*
 * Checks that LogAsync calls its callback exactly once, after every chunk of the record has been
 * posted, and that the response carries the whole payload. Callback awaits the callback and
 * returns its response together with the number of calls it received.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CLSCLientLibrary;
using Xunit;

namespace CLSClientLibrary.Tests
{
    public class LogAsyncTests : Harness
    {
        [Fact]
        public async Task LogAsync_CallsBackOnceAfterTheLastChunk()
        {
            await StartStandIn();
            // Two 2500-character values don't fit in one post, so StandIn receives two records,
            // yet the callback fires only once, with Succeeded.
            var (response, calls) = await Callback(callBack => Create(ServiceContexts).LogAsync("scen", "async", MessageType.Info,
                new Dictionary<string, string>(),
                new Dictionary<string, string> { { "a", new string('a', 2500) }, { "b", new string('b', 2500) } }, callBack));

            Assert.Equal(1, calls);
            Assert.Equal(2, StandIn.Received.Count);
            Assert.Equal(Status.Succeeded, response.CLSStatus);
            // Payload ends with both values in their original order, so it describes the whole
            // record rather than only the last chunk.
            Assert.EndsWith("&a=\"" + new string('a', 2500) + "\"&b=\"" + new string('b', 2500) + "\"", response.Payload);
        }

        [Fact]
        public async Task LogAsync_NoAdditionalData_PostsBasicFieldsOnceAndCallsBack()
        {
            await StartStandIn();
            // Empty additional data still produces one post, carrying the basic fields, and one
            // callback.
            var (response, calls) = await Callback(callBack => Create(ServiceContexts).LogAsync("async", MessageType.Info,
                new Dictionary<string, string> { { "a", "1" } }, new Dictionary<string, string>(), callBack));

            Assert.Equal(1, calls);
            var record = Assert.Single(StandIn.Received);
            // Values reach the service wrapped in double quotes.
            Assert.Equal("\"1\"", record.Fields["a"]);
            Assert.Equal(Status.Succeeded, response.CLSStatus);
            Assert.EndsWith("&a=\"1\"", response.Payload);
        }
    }
}
