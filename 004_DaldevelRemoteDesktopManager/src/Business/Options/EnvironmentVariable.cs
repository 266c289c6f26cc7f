/*
 * Stores one environment variable as an XML-serializable name and value pair, with
 * UnknownProperties holding child elements the serializer does not map.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    [Serializable]
    public class EnvironmentVariable
    {
        public EnvironmentVariable()
        {
            Name = String.Empty;
            Value = String.Empty;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this stores the arguments as given, even null.
        /// </summary>
        public EnvironmentVariable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [DefaultValue("")]
        public string Name { get; set; }

        [XmlAnyElement()]
        public XmlElement[] UnknownProperties { get; set; }

        [DefaultValue("")]
        public string Value { get; set; }
    }
}
