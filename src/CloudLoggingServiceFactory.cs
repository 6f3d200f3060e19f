/*
 * Builds a logging service from a configuration file. It loads and decrypts the configuration and
 * chooses the request type by whether a gateway Client section was loaded. It then hands both to
 * CloudLoggingService.
 */
using System;
using CLSCLientLibrary.Interface;

namespace CLSCLientLibrary
{
    /// <summary>
    /// Library exception type for token problems; it carries only the standard constructors.
    /// </summary>
    public class InvalidTokenException : Exception
    {
        public InvalidTokenException() { }

        public InvalidTokenException(string message) : base(message) { }

        public InvalidTokenException(string message, Exception innerException) : base(message, innerException) { }

        protected InvalidTokenException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

	public class CloudLoggerServiceFactory
	{
		public static ICloudLoggingService GetLoggingService(String token, String appname, String appcontext, String configurationFilepath)
		{
			return GetLoggingService(token, appname, appcontext, configurationFilepath, null);
		}

		public static ICloudLoggingService GetLoggingService(String token, String appname, String appcontext, String configurationFilepath, ICLSLogger logger)
		{
			// The optional logger is registered before the configuration is loaded, so it is in
			// place for any warnings Load logs about the file's contents.
			if (null != logger)
			{
				CLSLogger.AddLogger(logger);
			}

			Configuration configuration = CreateConfiguration(configurationFilepath);
			CLSWebRequest clsWebRequest = CreateWebRequestor(configuration);

            CLSLogger.LogMessage(MessageType.Info, "WebRequestor type - {0}", clsWebRequest.GetType());
            return new CloudLoggingService(appname, appcontext, token, configuration, clsWebRequest);
		}

        private static Configuration CreateConfiguration(String configurationFilepath)
        {
            var configuration = new Configuration();
            configuration.Load(configurationFilepath);
            return configuration;
        }

        private static CLSWebRequest CreateWebRequestor(Configuration configuration)
        {
            CLSWebRequest clsWebRequest;
            // Client is null both when the file has no Client element and when that element lacked
            // a child, so either case falls back to TernWebRequest; otherwise posts go through the
            // gateway.
            if (configuration.Client == null)
                clsWebRequest = new CLSClientLibrary.TernWebRequest(configuration);
            else
                clsWebRequest = new CLSClientLibrary.APIGatewayWebRequest(configuration);

            return clsWebRequest;
        }
    }
}
