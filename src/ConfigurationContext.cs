/*
 * Holds one configuration context entry: an app name, an app context and the logging service URL
 * for that pair. CloudLoggingService uses the entry whose name and context both match its own,
 * ignoring case. If none matches, it falls back to an entry whose name and context are both
 * "default".
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;

#pragma warning disable 1591

namespace CLSCLientLibrary
{
    /// <summary>
    /// Serializable class to represent the context sections from the configuration
    /// </summary>
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    internal class ConfigurationContext
    {
        private string m_appname;

        private string m_appcontext;

        private string m_loggingServiceUrl;

        /// <summary>
        /// Values are stored exactly as given, with no check for null or URL format, so a bad URL
        /// shows up only when a caller builds a Uri from it.
        /// </summary>
        public ConfigurationContext(string appName, string appcontext, string loggingServiceUrl)
        {
            this.m_appname = appName;
            this.m_appcontext = appcontext;
            m_loggingServiceUrl = loggingServiceUrl;
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Appname
        {
            get
            {
                return m_appname;
            }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string Appcontext
        {
            get
            {
                return m_appcontext;
            }
        }

        [XmlElement(Form = XmlSchemaForm.Unqualified)]
        public string LoggingServiceUrl
        {
            get
            {
                return m_loggingServiceUrl;
            }
        }                
    }
}
#pragma warning restore 1591
