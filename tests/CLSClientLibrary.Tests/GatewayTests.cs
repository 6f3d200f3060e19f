/*
 * Tests the API gateway client settings. A complete Client element sends posts to its gateway URL
 * with a header built from the decrypted key. A key that can't be decrypted makes every send fail.
 * A client missing an element is ignored, and the plain service URL is used instead. StandIn, when
 * started with --header, answers 401 to any post that lacks that header value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CLSCLientLibrary;
using Xunit;

namespace CLSClientLibrary.Tests
{
    public class GatewayTests : Harness
    {
        /// <summary>
        /// The "{APIKey}" placeholder in RequestHeaderValue is filled with the decrypted key:
        /// encrypting k123 yields the header value "Key k123" that StandIn expects.
        /// </summary>
        private string Client(string apiKey, string url, string leaveOut = null)
        {
            var elements = new Dictionary<string, string>
            {
                { "Name", "client" }, { "APIKey", apiKey }, { "RequestHeader", "X-Api-Key" },
                { "RequestHeaderValue", "Key {APIKey}" }, { "APIGatewayUrl", url },
            };
            // When leaveOut is null, removing the empty key changes nothing, so all five elements
            // are written.
            elements.Remove(leaveOut ?? "");
            string client = "";
            foreach (var element in elements) client += $"<{element.Key}>{element.Value}</{element.Key}>";
            return ServiceContexts + "<Client>" + client + "</Client>";
        }

        [Fact]
        public async Task Gateway_SendsToGatewayUrlWithTheKeyHeader()
        {
            await StartStandIn("--header", "X-Api-Key", "--value", "Key k123");
            var service = Create(Client(Encrypt("k123"), Service + "/gateway"));

            Assert.Equal(Service + "/gateway", service.CurrentCloudLoggingServiceUrl.ToString());
            var response = service.LogSync("gw", MessageType.Info, new Dictionary<string, string>(), new Dictionary<string, string> { { "a", "1" } });
            Assert.Equal(Status.Succeeded, response.CLSStatus);
            // Assert.Single also proves that exactly one post was made, and its path shows it went
            // to the gateway URL.
            Assert.Equal("/gateway", Assert.Single(StandIn.Received).Path);
        }

        [Fact]
        public async Task Gateway_KeyThatDoesNotDecryptSendsNothing_IncompleteClientFallsBack()
        {
            await StartStandIn();
            // "not-base64" cannot be decrypted, so the sync and async calls both report Failed and
            // nothing reaches StandIn.
            var service = Create(Client("not-base64", Service + "/gateway"));
            Assert.Equal(Status.Failed, service.LogSync("gw", MessageType.Info, new Dictionary<string, string>(), new Dictionary<string, string>()).CLSStatus);
            var (response, _) = await Callback(callBack => service.LogAsync("gw", MessageType.Info, new Dictionary<string, string>(), new Dictionary<string, string>(), callBack));
            Assert.Equal(Status.Failed, response.CLSStatus);
            Assert.Empty(StandIn.Received);

            // Without RequestHeader the client is incomplete, so the URL falls back to Service +
            // "/logs". StandIn was started here without --header, so it accepts posts that carry
            // no key header.
            service = Create(Client(Encrypt("k123"), Service + "/gateway", leaveOut: "RequestHeader"));
            Assert.Equal(Service + "/logs", service.CurrentCloudLoggingServiceUrl.ToString());
            Assert.Equal(Status.Succeeded, service.LogSync("plain", MessageType.Info, new Dictionary<string, string>(), new Dictionary<string, string>()).CLSStatus);
            Assert.Equal("/logs", Assert.Single(StandIn.Received).Path);
        }
    }
}
