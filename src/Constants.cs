/*
 * Named string values for application names and contexts, plus the built-in token list that every
 * Configuration starts its token list from.
 */
using System;

namespace CLSCLientLibrary
{
	public class AppName
	{
		public const String Qbdt = "qbdt";
		public const String Pos = "pos";
	}

	public class AppContext
	{
		public const String Support = "support";
		/// <summary>
		/// The constant's name and its value differ; callers get "tracking".
		/// </summary>
		public const String Study = "tracking";
		public const String Fact = "fact";
		public const String LED = "led";
	}

    internal class DefaultTokenList
    {
        private const string IPDToken = "<IPD_TOKEN>";
        private const string ActiveXToken = "<ACTIVEX_TOKEN>";
        private const string JavascriptToken = "<JAVASCRIPT_TOKEN>";
        private const string LEDToken = "<LED_TOKEN>";
        private const string TernToken = "<TERN_TOKEN>";

        public static System.Collections.Generic.ICollection<string> GetTokens()
        {
            // A fresh list on every call, so a caller that adds tokens changes only its own copy.
            return new System.Collections.Generic.List<string>()
            {
                IPDToken,
                ActiveXToken,
                JavascriptToken,
                LEDToken,
                TernToken
            };
        }
    }
}
