using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CLSCLientLibrary;
using Xunit;

namespace CLSClientLibrary.Tests
{
    public class LogAsyncTests : Harness
    {
        private async Task<(CLSResponse, int)> LogAsync(Action<CLSCLientLibrary.Interface.ICloudLoggingService, Action<CLSResponse>> log)
        {
            string path = Settings("<Contexts>" + Context("default", "default", Service + "/logs") + "</Contexts>");
            var service = CloudLoggerServiceFactory.GetLoggingService(Token, AppName.Qbdt, CLSCLientLibrary.AppContext.Support, path);
            int calls = 0;
            var done = new TaskCompletionSource<CLSResponse>();
            log(service, r => { Interlocked.Increment(ref calls); done.TrySetResult(r); });
            var response = await done.Task.WaitAsync(TimeSpan.FromSeconds(30));
            await Task.Delay(300);
            return (response, calls);
        }

        [Fact]
        public async Task LogAsync_CallsBackOnceAfterTheLastChunk()
        {
            await StartStandIn();
            var (response, calls) = await LogAsync((service, callBack) => service.LogAsync("scen", "async", MessageType.Info,
                new Dictionary<string, string>(),
                new Dictionary<string, string> { { "a", new string('a', 2500) }, { "b", new string('b', 2500) } }, callBack));

            Assert.Equal(1, calls);
            Assert.Equal(2, StandIn.Received.Count);
            Assert.Equal(Status.Succeeded, response.CLSStatus);
            Assert.EndsWith("&a=\"" + new string('a', 2500) + "\"&b=\"" + new string('b', 2500) + "\"", response.Payload);
        }

        [Fact]
        public async Task LogAsync_NoAdditionalData_PostsBasicFieldsOnceAndCallsBack()
        {
            await StartStandIn();
            var (response, calls) = await LogAsync((service, callBack) => service.LogAsync("async", MessageType.Info,
                new Dictionary<string, string> { { "a", "1" } }, new Dictionary<string, string>(), callBack));

            Assert.Equal(1, calls);
            var record = Assert.Single(StandIn.Received);
            Assert.Equal("\"1\"", record.Fields["a"]);
            Assert.Equal(Status.Succeeded, response.CLSStatus);
            Assert.EndsWith("&a=\"1\"", response.Payload);
        }
    }
}
