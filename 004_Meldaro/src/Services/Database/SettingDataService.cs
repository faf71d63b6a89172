/*
 * Keeps named settings and the setting type table in the local database. InsertUpdateSettings
 * upserts each setting by server ID, then refreshes the SettingType rows from every member of
 * SettingTypeEnum, using the member's numeric value as ID and its name as Name. Reads look a
 * setting up by Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Meldaro.Enums;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;
using SQLite;

namespace Meldaro.Services.Database
{
    public class SettingDataService : ISettingDataService
    {
        private readonly IDatabaseConnectionService _connection;

        TableQuery<Setting> Setting => _connection.DbMain.Setting;

        public SettingDataService(IDatabaseConnectionService databaseConnectionService)
        {
            _connection = databaseConnectionService;
        }

        /// <summary>
        /// Returns null for a null name without querying; otherwise the first setting with that
        /// name, or null.
        /// </summary>
        public Setting GetValueForSetting(string name)
        {
            if (name == null) return null;
            return _connection.DbMain.Setting.FirstOrDefault(s => s.Name == name);
        }

        /// <summary>
        /// A setting without a positive ID is treated as new. On a match the stored MobileID is
        /// copied onto the incoming setting so Update hits the existing row.
        /// </summary>
        private bool CheckSettingExists(Setting setting)
        {
            if (setting != null && setting.ID > 0)
            {
                var existingSetting = _connection.DbMain.Setting.FirstOrDefault(e => e.ID == setting.ID);
                if (existingSetting != null) setting.MobileID = existingSetting.MobileID;

                return existingSetting != null && existingSetting.ID > 0;
            }
            else
                return false;
        }

        /// <summary>
        /// The list must not be null. Setting types are refreshed on every call, even when the list
        /// is empty.
        /// </summary>
        public void InsertUpdateSettings(List<Setting> settings)
        {
            foreach (var s in settings)
            {
                if (CheckSettingExists(s))
                {
                    UpdateSetting(s);
                }
                else
                {
                    InsertSetting(s);
                }
            }
            InsertUpdateSettingType();
        }

        private void InsertSetting(Setting setting)
        {
            _connection.DbMain.Insert(setting);
        }

        private void UpdateSetting(Setting setting)
        {
            _connection.DbMain.Update(setting);
        }

        /// <summary>
        /// A member whose value is 0 or below never counts as existing, so it goes to Insert on
        /// each run.
        /// </summary>
        private bool CheckSettingTypeExists(SettingType settingType)
        {
            if (settingType != null && settingType.ID > 0)
            {
                var existingType= _connection.DbMain.SettingType.FirstOrDefault(e => e.ID == settingType.ID);              

                return existingType != null && existingType.ID > 0;
            }
            else
                return false;
        }

        private void InsertUpdateSettingType()
        {
            // Example: a member with value 3 yields a SettingType with ID 3 and the member's name,
            // updated when a row with ID 3 exists and inserted otherwise.
            foreach (var setting in Enum.GetValues(typeof(SettingTypeEnum)).Cast<SettingTypeEnum>()
                .Select(s => (Value: s, Id: (int)s)).ToList())
            {
                var settingType = new SettingType() { ID = setting.Id, Name = Convert.ToString(setting.Value) };

                if (CheckSettingTypeExists(settingType))
                {
                    _connection.DbMain.Update(settingType);
                }
                else
                {
                    _connection.DbMain.Insert(settingType);
                }
            }
        }
        /// <summary>
        /// Same lookup as GetValueForSetting, without the null-name guard.
        /// </summary>
        public Setting GetSetting(string name)
        {
            return _connection.DbMain.Setting.FirstOrDefault(s => s.Name == name);
        }
    }
}
