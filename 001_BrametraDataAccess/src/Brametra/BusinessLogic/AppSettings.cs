using System;
using System.Collections.Generic;
using System.IO;

namespace Brametra.BusinessLogic
{
    /// <summary>
    /// Holds typed settings keyed by section and id. Defaults are set in code, then overridden from
    /// an ini file under the common application data folder.
    /// </summary>
    public static class AppSettings
    {
        public static string GetAppSettingsPath()
        {
            return Path.Combine(
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), WhiteLabelledBuild.CustomValues.ProgramDataApplicationFolder),
                        "Brametra.UI.ConsoleApp.ini");
        }

        private class AppProperty
        {
            public object Value { get; set; }
            public AppProperty(object defaultValue)
            {
                Value = defaultValue;
            }
        }

        /// <summary>
        /// Only pairs given a default in the static constructor exist here. GetAppProperty for any
        /// other pair throws KeyNotFoundException.
        /// </summary>
        private static Dictionary<AppPropertySection, Dictionary<AppPropertyId, AppProperty>> properties_ =
            new Dictionary<AppPropertySection, Dictionary<AppPropertyId, AppProperty>>();

        private static Dictionary<AppPropertySection, string> sectionId2SectionName = new Dictionary<AppPropertySection, string>()
        {
            { AppPropertySection.Common, "Common"},
            { AppPropertySection.EWS, "EWS" },
            { AppPropertySection.EWSNormalMode, "EWS-NormalMode" },
            { AppPropertySection.EWSSlowMode, "EWS-SlowMode" },
            { AppPropertySection.EWSCalendarNormalMode, "EWS-Calendar-NormalMode" },
            { AppPropertySection.EWSCalendarSlowMode, "EWS-Calendar-SlowMode" },
            { AppPropertySection.IMAP, "IMAP" }
        };

        private static Dictionary<AppPropertyId, string> propertyId2PropertyName = new Dictionary<AppPropertyId, string>()
        {
            { AppPropertyId.IgnoreHistoricalItems, "IgnoreHistoricalItems" },
            { AppPropertyId.TotalDisconnectionTimeInMinutes, "TotalDisconnectionTimeInMinutes" },
            { AppPropertyId.Timeout, "Timeout" },
            { AppPropertyId.WorkerThreadNumber, "WorkerThreadNumber" },
            { AppPropertyId.ItemsPerRequest, "ItemsPerRequest" },
            { AppPropertyId.MaxItemsPerFolderPerRun, "MaxItemsPerFolderPerRun" },
            { AppPropertyId.MaxRetriesForMailbox, "MaxRetriesForMailbox" },
            { AppPropertyId.RetriesBeforeSwitchToSlowModeForEmailFolders, "RetriesBeforeSwitchToSlowModeForEmailFolders" },
            { AppPropertyId.MaxRetriesForEmailFolders, "MaxRetriesForEmailFolders" },
            { AppPropertyId.RetriesBeforeSwitchToSlowModeForCalendarFolders, "RetriesBeforeSwitchToSlowModeForCalendarFolders" },
            { AppPropertyId.MaxRetriesForCalendarFolders, "MaxRetriesForCalendarFolders" },
            { AppPropertyId.RetriesBeforeSwitchToSlowModeForOtherFolders, "RetriesBeforeSwitchToSlowModeForOtherFolders" },
            { AppPropertyId.MaxRetriesForOtherFolders, "MaxRetriesForOtherFolders" },
            { AppPropertyId.ItemsMaxTotalSize, "ItemsMaxTotalSize" },
            { AppPropertyId.MaxAttachmentsPerRequest, "MaxAttachmentsPerRequest" },
            { AppPropertyId.ServerBusyRetryTimeInSeconds, "ServerBusyRetryTimeInSeconds" },
            { AppPropertyId.ConnectionRetryTimeInSeconds, "ConnectionRetryTimeInSeconds" }
        };

        static AppSettings()
        {
            // set default values first
            SetAppProperty(AppPropertySection.Common, AppPropertyId.IgnoreHistoricalItems, false);
            SetAppProperty(AppPropertySection.Common, AppPropertyId.TotalDisconnectionTimeInMinutes, 120);

            SetAppProperty(AppPropertySection.EWS, AppPropertyId.Timeout, 300);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.ItemsMaxTotalSize, 100);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.MaxAttachmentsPerRequest, 20);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.ServerBusyRetryTimeInSeconds, 300);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.ConnectionRetryTimeInSeconds, 120);

            SetAppProperty(AppPropertySection.EWS, AppPropertyId.MaxRetriesForMailbox, 20);

            SetAppProperty(AppPropertySection.EWS, AppPropertyId.RetriesBeforeSwitchToSlowModeForEmailFolders, 3);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.MaxRetriesForEmailFolders, 10);

            SetAppProperty(AppPropertySection.EWS, AppPropertyId.RetriesBeforeSwitchToSlowModeForCalendarFolders, 1);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.MaxRetriesForCalendarFolders, 5);

            SetAppProperty(AppPropertySection.EWS, AppPropertyId.RetriesBeforeSwitchToSlowModeForOtherFolders, 3);
            SetAppProperty(AppPropertySection.EWS, AppPropertyId.MaxRetriesForOtherFolders, 10);

            SetAppProperty(AppPropertySection.EWSNormalMode, AppPropertyId.WorkerThreadNumber, 4);
            SetAppProperty(AppPropertySection.EWSNormalMode, AppPropertyId.ItemsPerRequest, 100);
            // -1 for MaxItemsPerFolderPerRun in normal mode, against fixed caps in slow mode,
            // suggests -1 means no per-run limit. This holds only if the callers treat it that
            // way.
            SetAppProperty(AppPropertySection.EWSNormalMode, AppPropertyId.MaxItemsPerFolderPerRun, -1);

            SetAppProperty(AppPropertySection.EWSSlowMode, AppPropertyId.WorkerThreadNumber, 2);
            SetAppProperty(AppPropertySection.EWSSlowMode, AppPropertyId.ItemsPerRequest, 50);
            SetAppProperty(AppPropertySection.EWSSlowMode, AppPropertyId.MaxItemsPerFolderPerRun, 10000);

            SetAppProperty(AppPropertySection.EWSCalendarNormalMode, AppPropertyId.WorkerThreadNumber, 4);
            SetAppProperty(AppPropertySection.EWSCalendarNormalMode, AppPropertyId.ItemsPerRequest, 100);
            SetAppProperty(AppPropertySection.EWSCalendarNormalMode, AppPropertyId.MaxItemsPerFolderPerRun, -1);

            SetAppProperty(AppPropertySection.EWSCalendarSlowMode, AppPropertyId.WorkerThreadNumber, 2);
            SetAppProperty(AppPropertySection.EWSCalendarSlowMode, AppPropertyId.ItemsPerRequest, 20);
            SetAppProperty(AppPropertySection.EWSCalendarSlowMode, AppPropertyId.MaxItemsPerFolderPerRun, 5000);

            SetAppProperty(AppPropertySection.IMAP, AppPropertyId.Timeout, 300);
            SetAppProperty(AppPropertySection.IMAP, AppPropertyId.WorkerThreadNumber, 4);
            SetAppProperty(AppPropertySection.IMAP, AppPropertyId.ItemsPerRequest, 50);
            SetAppProperty(AppPropertySection.IMAP, AppPropertyId.ItemsMaxTotalSize, 100);
            SetAppProperty(AppPropertySection.IMAP, AppPropertyId.ServerBusyRetryTimeInSeconds, 300);
            SetAppProperty(AppPropertySection.IMAP, AppPropertyId.ConnectionRetryTimeInSeconds, 120);

            // read actual values from ini file
            Load();
        }

        private static void SetAppProperty(AppPropertySection sectionId, AppPropertyId propertyId, object propertyValue)
        {
            if (!properties_.ContainsKey(sectionId))
            {
                properties_[sectionId] = new Dictionary<AppPropertyId, AppProperty>();
            }
            // A new AppProperty replaces any earlier one, so setting a pair again overwrites its
            // value instead of adding a duplicate.
            properties_[sectionId][propertyId] = new AppProperty(propertyValue);
        }

        public static T GetAppProperty<T>(AppPropertySection section, AppPropertyId propertyId)
        {
            // T must match the boxed type exactly: int for numbers and bool for flags. Asking for
            // long on an int value throws InvalidCastException.
            return (T)properties_[section][propertyId].Value;
        }

        public static void Load()
        {
            // If the ini file cannot be opened, the exception is swallowed and every default stays
            // in place.
            try
            {
                IniFile iniFile = new IniFile(GetAppSettingsPath());

                foreach (KeyValuePair<AppPropertySection, Dictionary<AppPropertyId, AppProperty>> sectionIdValue in properties_)
                {
                    foreach (KeyValuePair<AppPropertyId, AppProperty> prop in sectionIdValue.Value)
                    {
                        // This assigns Value on an existing entry and never adds or removes one,
                        // so the dictionaries are not changed while they are being enumerated.
                        ReadValueFromIni(iniFile, sectionIdValue.Key, prop);
                    }
                }
            }
            catch { }
        }

        private static void ReadValueFromIni(IniFile iniFile, AppPropertySection sectionId, KeyValuePair<AppPropertyId, AppProperty> prop)
        {
            try
            {
                // Ini key names come from propertyId2PropertyName and sectionId2SectionName. An id
                // missing from either map throws, and the catch below hides it, keeping the
                // default.
                if (iniFile.KeyExists(propertyId2PropertyName[prop.Key], sectionId2SectionName[sectionId]))
                {
                    // The type of the current value chooses the parser, so an ini entry can never
                    // change a setting's type. A value that fails int.Parse leaves the default
                    // unchanged.
                    if (prop.Value.Value is int)
                    {
                        properties_[sectionId][prop.Key].Value = int.Parse(iniFile.Read(propertyId2PropertyName[prop.Key], sectionId2SectionName[sectionId]));
                    }
                    else if (prop.Value.Value is bool)
                    {
                        // Any text other than "true", ignoring case, reads as false, including "1"
                        // or "yes".
                        properties_[sectionId][prop.Key].Value = iniFile.Read(propertyId2PropertyName[prop.Key], sectionId2SectionName[sectionId]).ToLower() == "true";
                    }
                }
            }
            catch { }
        }
    }
}
