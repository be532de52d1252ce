/*
 * Maps the error-reporting DW registry values onto nullable properties, where null means the value
 * was missing or unusable in that key. GetSettings(location) opens one of four keys and fills a
 * fresh instance through typed loaders that reject values of the wrong registry kind. The
 * parameterless GetSettings reads all four keys and folds them together with MergeWith, so the
 * earlier locations win. Save writes back to a single location, creating the key when needed, and
 * writes only the properties that hold a value. DebugLog.Enabled reads the merged VerboseLog and
 * writes to the current-user policy location only.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;

namespace MS.ErrorReporting
{
    /// <summary>
    /// Managed representation of the Watson DWORD and String registry values 
    /// </summary>
    public sealed class WatsonSettings
    {
        /// <summary> Get/set for 'DWAllQueuesHeadless' </summary>
        [CLSCompliant(false)]
        public bool? AllQueuesHeadless
        {
            get { return allQueuesHeadless; }
            set { allQueuesHeadless = value; }
        }
        /// <summary>
        /// Every backing field starts as null, meaning not set. Save skips null fields, and
        /// MergeWith lets a later location fill them.
        /// </summary>
        private bool? allQueuesHeadless = null;

        /// <summary> Get/set for 'DWAlwaysReport' </summary>
        [CLSCompliant(false)]
        public bool? AlwaysReport
        {
            get { return alwaysReport; }
            set { alwaysReport = value; }
        }
        private bool? alwaysReport = null;

        /// <summary> Get/set for 'DWBypassQueue' </summary>
        [CLSCompliant(false)]
        public bool? BypassQueue
        {
            get { return bypassQueue; }
            set { bypassQueue = value; }
        }
        private bool? bypassQueue = null;

        /// <summary> Get/set for 'DWCloseTransferDialogWhenDone' </summary>
        [CLSCompliant(false)]
        public bool? CloseTransferDialogWhenDone
        {
            get { return closeTransferDialogWhenDone; }
            set { closeTransferDialogWhenDone = value; }
        }
        private bool? closeTransferDialogWhenDone = null;

        /// <summary> Get/set for 'DWExplainerURL' (Dialog Explainer URL) </summary>
        public Uri ExplainerUrl
        {
            get { return explainerUrl; }
            set { explainerUrl = value; }
        }
        private Uri explainerUrl = null;

        /// <summary> Get/set for 'DWFileTreeRoot' (File Tree Root) </summary>
        public string FileTreeRoot
        {
            get { return fileTreeRoot; }
            set { fileTreeRoot = value; }
        }
        private string fileTreeRoot = null;

        /// <summary> Get/set for 'DWMaxQueueSize' </summary>
        [CLSCompliant(false)]
        public int? MaxQueueSize
        {
            // DWORD-backed and taken as read, with no range check in this class; LoadInt passes
            // any DWORD through.
            get { return maxQueueSize; }
            set { maxQueueSize = value; }
        }
        private int? maxQueueSize = null;

        /// <summary> Get/set for 'DWNeverUpload' </summary>
        [CLSCompliant(false)]
        public bool? NeverUpload
        {
            get { return neverUpload; }
            set { neverUpload = value; }
        }
        private bool? neverUpload = null;

        /// <summary> Get/set for 'DWNoExternalUrl' </summary>
        [CLSCompliant(false)]
        public bool? NoExternalUrl
        {
            get { return noExternalUrl; }
            set { noExternalUrl = value; }
        }
        private bool? noExternalUrl = null;

        /// <summary> Get/set for 'DWNoFileCollection' </summary>
        [CLSCompliant(false)]
        public bool? NoFileCollection
        {
            get { return noFileCollection; }
            set { noFileCollection = value; }
        }
        private bool? noFileCollection = null;

        /// <summary> Get/set for 'DWNoSecondLevelCollection' </summary>
        [CLSCompliant(false)]
        public bool? NoSecondLevelCollection
        {
            get { return noSecondLevelCollection; }
            set { noSecondLevelCollection = value; }
        }
        private bool? noSecondLevelCollection = null;

        /// <summary> Get/set for 'DWNoSignOffQueueReporting' </summary>
        [CLSCompliant(false)]
        public bool? NoSignOffQueueReporting
        {
            get { return noSignOffQueueReporting; }
            set { noSignOffQueueReporting = value; }
        }
        private bool? noSignOffQueueReporting = null;

        /// <summary> Get/set for 'DWQueuePesterInterval' </summary>
        [CLSCompliant(false)]
        public int? QueuePesterInterval
        {
            get { return queuePesterInterval; }
            set { queuePesterInterval = value; }
        }
        private int? queuePesterInterval = null;

        /// <summary> Get/set for 'DWReporteeName' </summary>
        public string ReporteeName
        {
            get { return reporteeName; }
            set { reporteeName = value; }
        }
        private string reporteeName = null;

        /// <summary> Get/set for 'DWTracking' </summary>
        [CLSCompliant(false)]
        public bool? Tracking
        {
            get { return tracking; }
            set { tracking = value; }
        }
        private bool? tracking = null;

        /// <summary> Get/set for 'DWURLLaunch' </summary>
        public Uri LaunchUrl
        {
            get { return launchUrl; }
            set { launchUrl = value; }
        }
        private Uri launchUrl = null;

        /// <summary> Get/set for 'DWVerboseLog' </summary>
        [CLSCompliant(false)]
        public bool? VerboseLog
        {
            get { return verboseLog; }
            set { verboseLog = value; }
        }
        /// <summary>
        /// DebugLog.Enabled is true only when the merged value here is true; null and false both
        /// read as disabled.
        /// </summary>
        private bool? verboseLog = null;

        /// <summary> Retrieve the Watson settings in the specified registry location </summary>
        public static WatsonSettings GetSettings(SettingsLocation location)
        {
            // A fresh instance with every property null; if the key is missing it is returned
            // unchanged.
            WatsonSettings settings = new WatsonSettings();
            RegistryKey key = null;

            // Each case opens its key without write access. A missing key gives null rather than
            // an exception.
            switch (location)
            {
            case SettingsLocation.CurrentUserPolicy:
                key = Registry.CurrentUser.OpenSubKey("Software\\Policies\\Microsoft\\PCHealth\\ErrorReporting\\DW");
                break;
            case SettingsLocation.LocalMachinePolicy:
                key = Registry.LocalMachine.OpenSubKey("Software\\Policies\\Microsoft\\PCHealth\\ErrorReporting\\DW");
                break;
            case SettingsLocation.CurrentUserRegistry:
                key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\PCHealth\\ErrorReporting\\DW");
                break;
            case SettingsLocation.LocalMachineRegistry:
                key = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\PCHealth\\ErrorReporting\\DW");
                break;
            default:
                // Any value outside the four named locations is rejected here, before any registry
                // access.
                throw new ArgumentOutOfRangeException("location", location, ExceptionStrings.BadLocation);
            }

            if (key != null)
            {
                // The key is disposed as soon as loading finishes, because the returned object
                // keeps only copied values and no handle.
                using (key)
                {
                    settings.LoadFromRegistry(key);
                }
            }

            return settings;
        }

        /// <summary> Retrieve a merged set of Watson settings </summary>
        /// <returns>WatsonSettings object containing merged values from 4 registry locations</returns>
        public static WatsonSettings GetSettings()
        {
            // Priority runs current-user policy, machine policy, current-user registry, then
            // machine registry. Example: if VerboseLog is absent from user policy, false in
            // machine policy and true in the user registry, the result is false. Each call opens
            // and reads up to four keys.
            WatsonSettings settings = GetSettings(SettingsLocation.CurrentUserPolicy);
            settings.MergeWith(GetSettings(SettingsLocation.LocalMachinePolicy));
            settings.MergeWith(GetSettings(SettingsLocation.CurrentUserRegistry));
            settings.MergeWith(GetSettings(SettingsLocation.LocalMachineRegistry));
            return settings;
        }

        /// <summary> Write the specified settings to the given location in the registry </summary>
        /// <param name="location">Indicates the branch of the registry to operate on</param>
        public void Save(SettingsLocation location)
        {
            // CreateSubKey opens the key for writing, creating it if absent, so saving to a
            // location that has never been written still succeeds when access allows it.
            switch (location)
            {
            case SettingsLocation.CurrentUserPolicy:
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Policies\\Microsoft\\PCHealth\\ErrorReporting\\DW"))
                    Save(key);
                break;
            case SettingsLocation.LocalMachinePolicy:
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Policies\\Microsoft\\PCHealth\\ErrorReporting\\DW"))
                    Save(key);
                break;
            case SettingsLocation.CurrentUserRegistry:
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\PCHealth\\ErrorReporting\\DW"))
                    Save(key);
                break;
            case SettingsLocation.LocalMachineRegistry:
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\PCHealth\\ErrorReporting\\DW"))
                    Save(key);
                break;
            default:
                throw new ArgumentOutOfRangeException("location", location, ExceptionStrings.BadLocation);
            }
        }

        /// <summary> Write the specified settings to the given registry key </summary>
        /// <param name="location">Registry key to be saved to</param>
        private void Save(RegistryKey location)
        {
            // CreateSubKey can return null instead of a key. This turns that case into an
            // InvalidOperationException before any value is written.
            if (location == null)
            {
                throw new InvalidOperationException(ExceptionStrings.CouldNotAccessRegistry);
            }

            // Only properties holding a value are written. A null property leaves any value
            // already in the key as it was, so a save never removes a setting.
            SaveBoolAsDword(location, "DWAllQueuesHeadless", this.AllQueuesHeadless);
            SaveBoolAsDword(location, "DWAlwaysReport", this.AlwaysReport);
            SaveBoolAsDword(location, "DWBypassQueue", this.BypassQueue);
            SaveBoolAsDword(location, "DWCloseTransferDialogWhenDone", this.CloseTransferDialogWhenDone);
            SaveBoolAsDword(location, "DWNeverUpload", this.NeverUpload);
            SaveBoolAsDword(location, "DWNoExternalUrl", this.NoExternalUrl);
            SaveBoolAsDword(location, "DWNoFileCollection", this.NoFileCollection);
            SaveBoolAsDword(location, "DWNoSecondLevelCollection", this.NoSecondLevelCollection);
            SaveBoolAsDword(location, "DWNoSignOffQueueReporting", this.NoSignOffQueueReporting);
            SaveBoolAsDword(location, "DWTracking", this.Tracking);
            SaveBoolAsDword(location, "DWVerboseLog", this.VerboseLog);

            // Both integers are written as DWORDs, the kind LoadInt requires, so a save followed
            // by a load returns the same numbers.
            SaveInt(location, "DWMaxQueueSize", this.MaxQueueSize);
            SaveInt(location, "DWQueuePesterInterval", this.QueuePesterInterval);

            SaveString(location, "DWExplainerURL", this.ExplainerUrl);
            SaveString(location, "DWFileTreeRoot", this.FileTreeRoot);
            SaveString(location, "DWReporteeName", this.ReporteeName);
            SaveString(location, "DWURLLaunch", this.LaunchUrl);
        }

        /// <summary> Save off a registry value if it contains a value </summary>
        private static void SaveBoolAsDword(RegistryKey key, string name, bool? value)
        {
            // When value is null nothing is written, and any existing registry value keeps its old
            // contents.
            if (value.HasValue)
            {
                // true becomes 1 and false becomes 0. Passing an int to SetValue stores a DWORD,
                // which matches the only two values LoadBoolFromDword accepts.
                key.SetValue(name, value.GetValueOrDefault() ? 1 : 0);
            }
        }

        /// <summary> Save off a registry value if it contains a value </summary>
        private static void SaveInt(RegistryKey key, string name, int? value)
        {
            // Same rule as the bool case: a null int leaves the registry value untouched.
            if (value.HasValue)
            {
                key.SetValue(name, value.Value);
            }
        }

        /// <summary> Save off a registry value if it contains a value </summary>
        private static void SaveString(RegistryKey key, string name, object value)
        {
            if (value != null)
            {
                // The value is stored as a string value, which is the only kind LoadString accepts
                // back.
                key.SetValue(name, value.ToString());
            }
        }

        /// <summary> Get the WatsonSettings from the registry </summary>
        private void LoadFromRegistry(RegistryKey key)
        {
            // Every property is assigned, including with null, so values set on this instance
            // beforehand would be lost. GetSettings only calls this on a fresh instance.
            AllQueuesHeadless               = LoadBoolFromDword(key, "DWAllQueuesHeadless");
            AlwaysReport                    = LoadBoolFromDword(key, "DWAlwaysReport");
            BypassQueue                     = LoadBoolFromDword(key, "DWBypassQueue");
            CloseTransferDialogWhenDone     = LoadBoolFromDword(key, "DWCloseTransferDialogWhenDone");
            NeverUpload                     = LoadBoolFromDword(key, "DWNeverUpload");
            NoExternalUrl                   = LoadBoolFromDword(key, "DWNoExternalUrl");
            NoFileCollection                = LoadBoolFromDword(key, "DWNoFileCollection");
            NoSecondLevelCollection         = LoadBoolFromDword(key, "DWNoSecondLevelCollection");
            NoSignOffQueueReporting         = LoadBoolFromDword(key, "DWNoSignOffQueueReporting");
            Tracking                        = LoadBoolFromDword(key, "DWTracking");
            VerboseLog                      = LoadBoolFromDword(key, "DWVerboseLog");

            // The URL values go through LoadUrl, which adds an absolute-URI check on top of
            // LoadString.
            ExplainerUrl    = LoadUrl(key, "DWExplainerURL");
            LaunchUrl       = LoadUrl(key, "DWURLLaunch");
            FileTreeRoot    = LoadString(key, "DWFileTreeRoot");
            ReporteeName    = LoadString(key, "DWReporteeName");
            MaxQueueSize            = LoadInt(key, "DWMaxQueueSize");
            QueuePesterInterval     = LoadInt(key, "DWQueuePesterInterval");
        }

        /// <summary> Read a DWORD from the registry </summary>
        /// <returns>True or False if a DWORD exists with a value of 1 or 0; null otherwise</returns>
        private static bool? LoadBoolFromDword(RegistryKey key, string name)
        {
            // GetValue returns null when the value name does not exist in the key.
            object value = key.GetValue(name);
            if (value == null)
            {
                return null;
            }

            // A value with the right name but another kind, such as a string "1" or a QWORD, is
            // treated as not set.
            if (key.GetValueKind(name) != RegistryValueKind.DWord)
            {
                return null;
            }

            // DWORD data comes back boxed as int, so this cast holds once the kind check has
            // passed.
            switch ((int)value)
            {
            case 0: return false;
            case 1: return true;
            }

            // Any DWORD other than 0 or 1, for example 2, reads as not set, so during merging a
            // later location can supply the value.
            return null;
        }

        /// <summary> Read a DWORD from the registry </summary>
        /// <returns>One of the 'Watson' int values; null otherwise</returns>
        private static int? LoadInt(RegistryKey key, string name)
        {
            object value = key.GetValue(name);
            if (value == null)
            {
                return null;
            }

            // Only DWORDs count. A value of another kind is treated as missing.
            if (key.GetValueKind(name) != RegistryValueKind.DWord)
            {
                return null;
            }

            // Every DWORD is accepted with no range check. A DWORD above int.MaxValue arrives as a
            // negative int.
            return (int)value;
        }

        /// <summary> Read a string from the registry suitable for conversion into a URL </summary>
        /// <returns>Url object with the right string, or null</returns>
        private static Uri LoadUrl(RegistryKey key, string name)
        {
            string urlString = LoadString(key, name);
            // An empty string is mapped to null here, so an empty URL value does not stop a later
            // location from supplying one during the merge.
            if (string.IsNullOrEmpty(urlString))
            {
                return null;
            }

            Uri result;
            // UriKind.Absolute rejects relative text. For example, "help.htm" gives null instead
            // of a Uri.
            if (!Uri.TryCreate(urlString, UriKind.Absolute, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary> Read a string from the registry </summary>
        /// <returns>String object with the specified value; null otherwise </returns>
        private static string LoadString(RegistryKey key, string name)
        {
            object value = key.GetValue(name);
            if (value == null)
            {
                return null;
            }

            // Only plain string values pass. Expandable strings and multi-strings read as not set.
            if (key.GetValueKind(name) != RegistryValueKind.String)
            {
                return null;
            }

            // An empty string value is returned as "" rather than null. For FileTreeRoot and
            // ReporteeName, that counts as set and blocks later locations in MergeWith.
            return (string)value;
        }

        /// <summary> Copy all values from another instance into this one if this instance has no value </summary>
        /// <param name="other">Instance containing potential values</param>
        private void MergeWith(WatsonSettings other)
        {
            // Each field is copied only while this instance still lacks it, so the first location
            // that supplies a value keeps it across the remaining merges. other is only read.
            if (!this.AllQueuesHeadless.HasValue)
            {
                this.AllQueuesHeadless = other.AllQueuesHeadless;
            }

            if (!this.AlwaysReport.HasValue)
            {
                this.AlwaysReport = other.AlwaysReport;
            }

            if (!this.BypassQueue.HasValue)
            {
                this.BypassQueue = other.BypassQueue;
            }

            if (!this.CloseTransferDialogWhenDone.HasValue)
            {
                this.CloseTransferDialogWhenDone = other.CloseTransferDialogWhenDone;
            }

            if (!this.NeverUpload.HasValue)
            {
                this.NeverUpload = other.NeverUpload;
            }

            if (!this.NoExternalUrl.HasValue)
            {
                this.NoExternalUrl = other.NoExternalUrl;
            }

            if (!this.NoFileCollection.HasValue)
            {
                this.NoFileCollection = other.NoFileCollection;
            }

            if (!this.NoSecondLevelCollection.HasValue)
            {
                this.NoSecondLevelCollection = other.NoSecondLevelCollection;
            }

            if (!this.NoSignOffQueueReporting.HasValue)
            {
                this.NoSignOffQueueReporting = other.NoSignOffQueueReporting;
            }

            if (!this.Tracking.HasValue)
            {
                this.Tracking = other.Tracking;
            }

            if (!this.VerboseLog.HasValue)
            {
                this.VerboseLog = other.VerboseLog;
            }

            // Reference properties use a null check in place of HasValue. An empty string counts
            // as a value here.
            if (this.ExplainerUrl == null)
            {
                this.ExplainerUrl = other.ExplainerUrl;
            }

            if (this.LaunchUrl == null)
            {
                this.LaunchUrl = other.LaunchUrl;
            }

            if (this.FileTreeRoot == null)
            {
                this.FileTreeRoot = other.FileTreeRoot;
            }

            if (this.ReporteeName == null)
            {
                this.ReporteeName = other.ReporteeName;
            }

            // The two integers follow the same first-wins rule as the bools. A 0 read from an
            // earlier location still blocks later ones.
            if (!this.MaxQueueSize.HasValue)
            {
                this.MaxQueueSize = other.MaxQueueSize;
            }

            if (!this.QueuePesterInterval.HasValue)
            {
                this.QueuePesterInterval = other.QueuePesterInterval;
            }
        }
    }
}
