/*
 * Builds the set of fields that goes with every analytics event sent by the updater. Device,
 * processor, OS and a per-run session GUID are read once into static fields. Connection type and
 * system language are re-read on each call, and their string forms are cached until the enum value
 * changes. AddEventStandardData writes all of these into the event it is given, along with build
 * data from GameVersionInfo.instance, a timestamp and memory figures. AnalyticsFieldTypes supplies
 * the key strings, and AnalyticsEventTypes lists the event names.
 */
using System;
using Lannolix.Analytics;
using UnityEngine;
using UnityEngine.Networking;
using LANNOLIX.Build;
using UnityEngine.Profiling;

namespace LANNOLIX.Updater.Analytics
{
    public class AnalyticsDataProvider
    {
        /// <summary>
        /// These static readonly values are read once, when the class is first used, and every
        /// instance shares them. SessionID is a fresh GUID per run, so all events of one run carry
        /// the same id.
        /// </summary>
        private static readonly string DeviceModel = SystemInfo.deviceModel;
        private static readonly string DeviceUniqueIdentifier = SystemInfo.deviceUniqueIdentifier;
        private static readonly string ProcessorType = SystemInfo.processorType;
        private static readonly string SessionID = Guid.NewGuid().ToString();
        private static string _platform = "";
        private static readonly string OSVersion = SystemInfo.operatingSystem;

        /// <summary>
        /// These two start as a matching pair, so if the first read finds NotReachable the cached
        /// string is already correct and no conversion happens.
        /// </summary>
        private static NetworkReachability _connectionType = NetworkReachability.NotReachable;
        private static string _connectionTypeString = NetworkReachability.NotReachable.ToString();

        /// <summary>
        /// Returns the fixed text "Windows". The empty start value passes the whitespace test once
        /// and the text is appended; later reads return it unchanged, and nothing here queries the
        /// running system.
        /// </summary>
        private static string Platform
        {
            get
            {
                // Only evaluate once since it should never change during run
                if (string.IsNullOrWhiteSpace(_platform))
                {
                    _platform += "Windows";
                }
                return _platform;
            }
        }

        private static string ConnectionType
        {
            get
            {
                // Converting this to string with all the strings for each engine
                // every time is not going to be great for memory conservation or 
                // performance, so store reference to last and simply reset Enum
                // if Enum doesn't match last reference.
                if (_connectionType != Application.internetReachability)
                {
                    _connectionType = Application.internetReachability;
                    _connectionTypeString = _connectionType.ToString();
                }
                return _connectionTypeString;
            }
        }

        private static string _systemLanguageString;
        private static SystemLanguage _systemLanguage;

        private static string SystemLanguageString
        {
            get
            {
                // The empty-string test forces the first fill. Without it, _systemLanguage starts
                // at the enum's default value and would already match a system reporting that same
                // language.
                if (string.IsNullOrEmpty(_systemLanguageString) || _systemLanguage != Application.systemLanguage)
                {
                    _systemLanguage = Application.systemLanguage;
                    _systemLanguageString = _systemLanguage.ToString();
                }
                return _systemLanguageString;
            }
        }

        /// <summary>
        /// DateTime.Now is local time, but DateTimeOffset takes its local offset, so
        /// ToUnixTimeSeconds still counts whole seconds since the UTC Unix epoch, returned as
        /// decimal text.
        /// </summary>
        private string GetAnalyticsTimestamp()
        {
            return new DateTimeOffset(DateTime.Now).ToUnixTimeSeconds().ToString();
        }

        /// <summary>
        /// Changes the given event in place and returns that same instance.
        /// GameVersionInfo.instance and its activeServerEnv must already exist, or the build fields
        /// throw.
        /// </summary>
        public AnalyticsEvent AddEventStandardData(AnalyticsEvent newEvent)
        {
            newEvent.Add(AnalyticsFieldTypes.EventName, newEvent.EventName);
            newEvent.Add(AnalyticsFieldTypes.Timestamp, GetAnalyticsTimestamp());
            newEvent.Add(AnalyticsFieldTypes.AppName, GameVersionInfo.instance.bundleProductName);
            newEvent.Add(AnalyticsFieldTypes.AppVersion, GameVersionInfo.instance.appDisplayVersion);
            newEvent.Add(AnalyticsFieldTypes.ServerType, GameVersionInfo.instance.activeServerEnv.envName);
            newEvent.Add(AnalyticsFieldTypes.BuildVersion, GameVersionInfo.instance.appChangeVersion);
            newEvent.Add(AnalyticsFieldTypes.Platform, Platform);
            newEvent.Add(AnalyticsFieldTypes.DeviceModel, DeviceModel);
            newEvent.Add(AnalyticsFieldTypes.DeviceUniqueIdentifier, DeviceUniqueIdentifier);
            newEvent.Add(AnalyticsFieldTypes.OsVersion, OSVersion);
            newEvent.Add(AnalyticsFieldTypes.IsDevelopmentBuild, GameVersionInfo.instance.DevelopmentBuild.ToString());
            newEvent.Add(AnalyticsFieldTypes.SessionId, SessionID);
            // Real seconds since the player started, not scaled game time.
            newEvent.Add(AnalyticsFieldTypes.SessionLength, Time.realtimeSinceStartup);
            // Both memory figures are Profiler byte counts cast to float, which keeps 24 bits of
            // precision: 100,000,001 bytes is sent as 100,000,000. RamAvailable is memory reserved
            // by Unity, not free system memory.
            newEvent.Add(AnalyticsFieldTypes.RamUsage, (float)Profiler.GetTotalAllocatedMemoryLong());
            newEvent.Add(AnalyticsFieldTypes.RamAvailable, (float)Profiler.GetTotalReservedMemoryLong());
            newEvent.Add(AnalyticsFieldTypes.CpuDetails, ProcessorType);
            newEvent.Add(AnalyticsFieldTypes.ConnectionType, ConnectionType);
            newEvent.Add(AnalyticsFieldTypes.SystemLanguage, SystemLanguageString);

            return newEvent;
        }
    }

    /// <summary>
    /// Key names for event fields. Message, StackTrace, UpdaterProgress and ExceptionType are not
    /// set by AddEventStandardData and are left to whoever builds the event.
    /// </summary>
    public static class AnalyticsFieldTypes
    {
        public static readonly string EventName = "event_name";
        public static readonly string AppName = "app_name";
        public static readonly string AppVersion = "app_version";
        public static readonly string ServerType = "server_type";
        public static readonly string BuildVersion = "build_version";
        public static readonly string Platform = "platform";
        public static readonly string DeviceModel = "device_model";
        public static readonly string OsVersion = "os_version";
        public static readonly string Message = "message";
        public static readonly string IsDevelopmentBuild = "is_development_build";
        public static readonly string SessionId = "session_id";
        public static readonly string SessionLength = "session_length";
        public static readonly string RamUsage = "ram_usage";
        public static readonly string RamAvailable = "ram_available";
        public static readonly string CpuDetails = "cpu_details";
        public static readonly string ConnectionType = "connection_type";
        public static readonly string Timestamp = "timestamp";
        public static readonly string DeviceUniqueIdentifier = "device_unique_identifier";
        public static readonly string StackTrace = "stack_trace";
        public static readonly string SystemLanguage = "system_language";
        public static readonly string UpdaterProgress = "updater_progress";
        public static readonly string ExceptionType = "exception_type";
    }

    /// <summary>
    /// Event names; AnalyticsManager sends PatcherStartup on initialization and PatcherQuit on
    /// application quit.
    /// </summary>
    public static class AnalyticsEventTypes
    {
        public const string PatcherSuccess = "PatcherSuccess";
        public const string PatcherFailure = "PatcherFailure";
        public const string PatcherBootFailure = "PatcherBootFailure";
        public const string PatcherRetry = "PatcherRetry";
        public const string PatcherSupport = "PatcherSupport";
        public const string PatcherQuit = "PatcherQuit";
        public const string PatcherException = "PatcherException";
        public const string PatcherStartup = "PatcherStartup";
    }
}
