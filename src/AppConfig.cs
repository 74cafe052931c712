using System;
using System.Configuration;
using System.Globalization;

namespace TorraNor.Drawing
{
	/// <summary>
	/// Reads settings from the appSettings section of the application .config file.
	/// </summary>
	internal static class AppConfig
	{
		/// <summary>
		/// The dots per inch of a standard screen.
		/// </summary>
		public static readonly float StandardScreenDpi = 96f;

		/// <summary>
		/// Returns the length stored under the key, or the default value if the key is missing or
		/// is not a number (invariant culture).
		/// </summary>
		public static float GetLength(string key, float defaultValue)
		{
			string text;
			try
			{
				// AppSettings throws ConfigurationErrorsException when the config file cannot be
				// read. That case also gives the default.
				text = ConfigurationManager.AppSettings[key];
			}
			catch (ConfigurationErrorsException)
			{
				return defaultValue;
			}
			float value;
			// The invariant culture reads "1.5" the same on every machine. Trim allows spaces
			// around the number.
			if (text != null && float.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				return value;
			return defaultValue;
		}
	}
}
