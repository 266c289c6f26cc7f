using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Daldevel.RemoteConnections
{
    public class RDPSettings
    {
        public string Host { get; set; }
        public uint Port { get; set; } = 3389;
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }

        public int Width { get; set; }
        public int Height { get; set; }
        public int ColorDepth { get; set; } = 32;
        public int CodecLevel { get; set; }
        public double ScaleFactor { get; set; } = 1;
        public uint DesktopScaleFactor { get; set; } = 100;
        public uint DeviceScaleFactor { get; set; } = 100;
        public bool OptimizeForRetinaDisplays { get; set; }
        public bool AutoScaleWithScreen { get; set; }
        public bool UseUnifiedMemory { get; set; }
        public bool SmartSizing { get; set; }
        public bool DynamicResolution { get; set; }

        public bool ConsoleMode { get; set; }
        public bool RestrictedAdminMode { get; set; }
        public bool EnableMstscCredentialParsing { get; set; }
        public bool UseTLS { get; set; } = true;
        public bool UseNLA { get; set; } = true;
        public bool UseRDP { get; set; }
        public string SSPIModule { get; set; }
        public string KerberosKdcUrl { get; set; }
        public string AuthenticationPackageList { get; set; }
        public string UserSpecifiedServerName { get; set; }
        public string LoadBalanceInfo { get; set; }
        public string PreConnectionBlob { get; set; }
        public string ClientHostname { get; set; }

        public bool NetworkAutoDetect { get; set; }
        public uint NetworkConnectionType { get; set; }
        public uint PerformanceFlags { get; set; }
        public bool BitmapPersistence { get; set; }
        public bool CompressionEnabled { get; set; }
        public uint CompressionLevel { get; set; }
        public uint KeyboardLayout { get; set; }
        public string OpenH264LibraryPath { get; set; }

        public bool RedirectClipboard { get; set; }
        public bool RedirectAllDrives { get; set; }
        public bool RedirectHomeDrive { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectSmartcards { get; set; }
        public int RedirectAudio { get; set; }
        public bool RedirectCapture { get; set; }
        public string AlternateShell { get; set; }
        public string ShellWorkingDirectory { get; set; }

        public string GatewayHostname { get; set; }
        public uint GatewayPort { get; set; } = 443;
        public string GatewayUsername { get; set; }
        public string GatewayPassword { get; set; }
        public string GatewayDomain { get; set; }
        public bool GatewayBypassLocal { get; set; }
        public bool GatewayHttpTransport { get; set; } = true;
        public bool GatewayRPCTransport { get; set; } = true;

        public bool IsJumpHost { get; set; }
        public string NowAgentDvcPipeName { get; set; }

        public string LogFilePath { get; set; }
        public string LogFileName { get; set; }

        /// <summary>
        /// The settings as text by name, the form in which they cross to the process that runs the session.
        /// </summary>
        public Dictionary<string, string> ToDictionary()
        {
            var values = new Dictionary<string, string>();

            foreach (PropertyInfo property in typeof(RDPSettings).GetProperties())
            {
                var value = property.GetValue(this);
                if (value != null)
                {
                    values[property.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }

            return values;
        }

        public static RDPSettings FromDictionary(Dictionary<string, string> values)
        {
            var settings = new RDPSettings();

            foreach (KeyValuePair<string, string> value in values)
            {
                var property = typeof(RDPSettings).GetProperty(value.Key);
                if (property != null)
                {
                    property.SetValue(settings, Convert.ChangeType(value.Value, property.PropertyType, CultureInfo.InvariantCulture));
                }
            }

            return settings;
        }
    }
}
