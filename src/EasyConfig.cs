using System;
using System.Configuration;

namespace BuySmithingParts {
	// Handles reading custom configuration from the config file.
	public static class EasyConfig {
		/// <summary>
		/// Returns defaultvalue only when the key is absent; a key that exists with an empty value
		/// yields string.Empty instead.
		/// </summary>
		private static string GetAppSetting(Configuration config,
			string key, string defaultvalue) {

			KeyValueConfigurationElement element = config.AppSettings.Settings[key];

			if (element != null) {
				string value = element.Value;

				if (!string.IsNullOrEmpty(value))
					return value;
			}
			else {
				return defaultvalue;
			}

			return string.Empty;
		}

		public static string ReadConfigValue(object inst,
			string key, string defaultvalue) {

			Configuration config = null;
			string retVal = defaultvalue;

			// Uses the assembly of inst's runtime type, so the .config file belonging to that
			// assembly is opened.
			string executableLocation = inst.GetType().Assembly.Location;

			// Any failure opening the file leaves config null, so the caller gets defaultvalue
			// back.
			try {
				config = ConfigurationManager.OpenExeConfiguration(
					executableLocation);
			}
			catch (Exception) {
			}

			if (config != null) {
				retVal = GetAppSetting(config, key, defaultvalue);
			}

			return retVal;
		}
	}
}
