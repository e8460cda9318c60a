/*
 * Reads two transmit-buffer settings from appSettings once, in the static constructor, falling
 * back to 8192 and 16 when a key is missing or unparsable.
 */
using System;
using System.Configuration;

namespace GeneralUtilities {
    // ASSUMPTION: we assume that the config file exists in the standard location(s).
    
    internal static class NotifierConfig {
        public static readonly int InitialTransmitBufferCount;
        public static readonly int DefaultTransmitBufferSize;

        static NotifierConfig() {
            DefaultTransmitBufferSize = ParseConfigItem("notifier.DefaultTransmitBufferSize", 8192);
            InitialTransmitBufferCount = ParseConfigItem("notifier.InitialTransmitBufferCount", 16);
        }

        /// <summary>
        /// An absent key gives null, which Int32.Parse rejects, so the catch returns the default;
        /// "abc" likewise yields the default.
        /// </summary>
        private static int ParseConfigItem(string key, int defaultValue) {
            try {
                return Int32.Parse(ConfigurationManager.AppSettings[key]);
            } catch {
                return defaultValue;
            }
        }
    }
}
