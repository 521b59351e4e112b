using System;
using Xamarin.Essentials;

namespace DalleVik.Portable.Services
{
	/// <summary>
	/// Wraps Xamarin.Essentials calls behind an interface so callers can swap the implementation.
	/// </summary>
	public interface IXamarinEssentialsService
	{
		// Preferences
		bool PreferencesContainsKey(string key);
		void PreferencesRemove(string key);
		/// <summary>
		/// The default value is returned when the key is absent.
		/// </summary>
		bool PreferencesGet(string key, bool defaultValue);
		void PreferencesSet(string key, bool value);
		void PreferencesSet(string key, string value);
		/// <summary>
		/// The string overload also returns the default when the key is absent.
		/// </summary>
		string PreferencesGet(string key, string defaultValue);


		// Browser
		System.Threading.Tasks.Task BrowserOpenAsync(string uri);
		/// <summary>
		/// Overload taking a parsed Uri; the other takes the raw string.
		/// </summary>
		System.Threading.Tasks.Task BrowserOpenAsync(Uri uri);


		//AppInfo
		bool IsFirstLaunchForCurrentVersion { get; }
		/// <summary>
		/// True only on the first launch since install; IsFirstLaunchForCurrentVersion also goes
		/// true after each update.
		/// </summary>
		bool IsFirstLaunchEver { get; }
		string PreviousVersion { get; }

		// Cache File System 
		string CacheDirectory { get; }

		// Compass
		void CompassStart(SensorSpeed sensorSpeed);
		/// <summary>
		/// Compass readings arrive through CompassReadingChanged between start and stop.
		/// </summary>
		void CompassStop();

		bool IsMonitoring { get; }
		event EventHandler<CompassChangedEventArgs> CompassReadingChanged;

		string AppDataDirectory { get; }
		System.IO.FileInfo[] ListAppFiles();
		/// <summary>Writes the bytes to a file of that name in the app's data folder and returns its full path.</summary>
		string SaveData(byte[] data, string fileName);
		System.Threading.Tasks.Task<string> SaveDataAsync(byte[] data, string fileName);

		// Device Info
		DevicePlatform DevicePlatform { get; }

		/// <summary>
		/// Returns the Major version of the OS running on the platform
		/// </summary>
		/// <example>If this is running on Android 10.1.0, you'd get 10.</example>
		int MajorPlaformVersion { get; }
	}
}
