/*
 * Checks how CloudLoggerServiceFactory builds a logging service from a settings file. The tests
 * cover which URL it picks among the configured contexts, and which tokens, hosts and files it
 * refuses. They also show how an encrypted token list adds accepted tokens. Each test writes its
 * settings through the Harness helpers Settings, Context and Encrypt, then calls the factory
 * directly, so nothing is posted.
 */
using System;
using System.IO;
using CLSCLientLibrary;
using Xunit;
using LibraryException = CLSClientLibrary.CLSClientLibraryException;

namespace CLSClientLibrary.Tests
{
    public class FactoryTests : Harness
    {
        [Fact]
        public void Factory_ChoosesExactContextThenDefaultThenBuiltInUrl()
        {
            // The context names differ in case from the enum values, so matching ignores case:
            // QBDT/Support is the exact match for Qbdt with Support.
            string defaults = Context("Default", "DEFAULT", "http://logging.standin.intuit.com/default");
            string exact = Context("QBDT", "Support", "http://logging.standin.intuit.net/exact");
            string path = Settings("<Contexts>" + defaults + exact + "</Contexts>");

            var service = CloudLoggerServiceFactory.GetLoggingService(Token, AppName.Qbdt, CLSCLientLibrary.AppContext.Support, path);
            Assert.Equal("http://logging.standin.intuit.net/exact", service.CurrentCloudLoggingServiceUrl.ToString());
            Assert.Equal(path, service.ConfigurationFilepath);

            // Pos with Fact has no context of its own, so the Default/DEFAULT entry supplies the
            // URL.
            service = CloudLoggerServiceFactory.GetLoggingService(Token, AppName.Pos, CLSCLientLibrary.AppContext.Fact, path);
            Assert.Equal("http://logging.standin.intuit.com/default", service.CurrentCloudLoggingServiceUrl.ToString());

            // Only an unrelated pos/fact context is left and there is no default entry, so the
            // factory falls back to its built-in URL.
            path = Settings("<Contexts>" + Context("pos", "fact", "http://logging.standin.intuit.com/pos") + "</Contexts>");
            service = CloudLoggerServiceFactory.GetLoggingService(Token, AppName.Qbdt, CLSCLientLibrary.AppContext.Support, path);
            Assert.Equal("https://support.qbdt.intuit.com/Supportability/MilestoneLoggerServlet", service.CurrentCloudLoggingServiceUrl.ToString());
        }

        [Fact]
        public void Factory_RefusesUnknownTokenForeignHostAndMissingFile()
        {
            string path = Settings("<Contexts>" + Context("default", "default", "http://logging.standin.intuit.com/") + "</Contexts>");
            // The string overload is given lowercase app name and context; an unlisted token is
            // refused with InvalidTokenException.
            Assert.Throws<InvalidTokenException>(() => CloudLoggerServiceFactory.GetLoggingService("unknown", "qbdt", "support", path));

            // With the known token, a context URL on a different host is enough to make the
            // factory throw the library's own exception.
            path = Settings("<Contexts>" + Context("default", "default", "http://logging.example.com/") + "</Contexts>");
            Assert.Throws<LibraryException>(() => CloudLoggerServiceFactory.GetLoggingService(Token, "qbdt", "support", path));

            // A settings path that does not exist is reported as FileNotFoundException, not as the
            // library's exception.
            Assert.Throws<FileNotFoundException>(() => CloudLoggerServiceFactory.GetLoggingService(Token, "qbdt", "support", path + ".missing"));
        }

        [Fact]
        public void TokenList_EncryptedTokensAreAccepted_NonBase64KeepsDefaultsOnly()
        {
            // TokenList holds the tokens joined by ';' and encrypted; once it is decrypted, each
            // listed token is accepted.
            string path = Settings("<TokenList>" + Encrypt("tok1;tok2") + "</TokenList>");
            Assert.NotNull(CloudLoggerServiceFactory.GetLoggingService("tok2", "qbdt", "support", path));

            // A plain list can't be decrypted, so tok1 is refused while the harness Token is still
            // accepted: an unreadable list leaves only the default tokens in force.
            path = Settings("<TokenList>tok1;tok2</TokenList>");
            Assert.Throws<InvalidTokenException>(() => CloudLoggerServiceFactory.GetLoggingService("tok1", "qbdt", "support", path));
            Assert.NotNull(CloudLoggerServiceFactory.GetLoggingService(Token, "qbdt", "support", path));
        }
    }
}
