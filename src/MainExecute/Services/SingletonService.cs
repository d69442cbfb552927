/*
 * Keeps one lazily loaded settings instance per derived type T. Its values sit in a dictionary
 * keyed by name, which derived properties read and write through GetUsedProp and SetUsedProp.
 * Current loads on first use from an encrypted JSON file in the application directory named after
 * the current user. It falls back to ResetToDefault when that file is missing or cannot be read.
 * Edits go to a copy from GetServiceClone, and SaveCloneToService merges the copy's changed
 * entries into Current, runs ExecuteUsedChanged for each changed property's UsedAttribute, then
 * writes the copy to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Q.MainExecute.Services.Ex;

namespace Q.MainExecute.Services
{
    /// <summary>
    /// 在綁定和用户單一相關,保存在電腦中設定參數時使用
    /// </summary>
    public abstract class SingletonService<T> : ISingletonService
        where T : SingletonService<T>, new()
    {
        /// <summary>
        /// Shared by every caller of the same T; null until first access, and again briefly while
        /// ReloadSetting rebuilds it.
        /// </summary>
        protected static T _cur;

        /// <summary>
        /// Keyed by the property name that CallerMemberName supplies, so a property's getter and
        /// setter share one entry.
        /// </summary>
        Dictionary<string, object> DictionaryData;//存儲變量的值

        public static T Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A null here triggers a load, which is how ReloadSetting rebuilds the instance.
                if (_cur == null)
                    InitService();

                return _cur;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void SetUsedProp<TProp>(TProp newValue,
            [CallerMemberName] string propName = null)
        {
            // Writes to the live instance are dropped, so Current only changes when a clone is
            // merged by SaveCloneToService.
            if (this == _cur)
                return;

            DictionaryData[propName] = newValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected TProp GetUsedProp<TProp>(
            [CallerMemberName] string propName = null)
        {
            // A property never set, or set to null, yields default(TProp), for example 0 for an
            // int.
            if (DictionaryData.ContainsKey(propName))
            {
                var result = DictionaryData[propName];
                if (result == null)
                {
                    return default(TProp);
                }
                else
                {
                    return (TProp)result;
                }
            }
            else
            {
                return default(TProp);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetServiceClone()
        {
            T result = new T();
            // Only the entries are copied; a mutable object stored as a value is then referenced
            // by both dictionaries.
            foreach (var item in DictionaryData)
            {
                result.DictionaryData[item.Key] = item.Value;
            }
            return result;
        }

        private static string AppSettingFilePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The file name is the current user's id followed by a fixed numeric suffix, so
                // each user gets a separate settings file.
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    MemCache.CurrentUser.UserId + (100 * 95).ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InitService()
        {
            T result = default(T);
            if (File.Exists(AppSettingFilePath))
            {
                try
                {
                    // Load is an instance method, so a throwaway T is created only to read and
                    // decrypt the file; any read, decrypt or JSON failure leaves result null.
                    result = Newtonsoft.Json.JsonConvert.
                        DeserializeObject<T>(new T().Load());
                }
                catch (Exception)
                {
                    //無需反饋
                }
            }
            // Covers both a missing file and a failed load.
            if (result == null)
            {
                result = new T();
                result.ResetToDefault();
            }
            // Assigned only after deserialization, so the setters run by the deserializer see a
            // different instance than _cur and their values are stored.
            SingletonService<T>._cur = result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected SingletonService()
        {
            DictionaryData = new Dictionary<string, object>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Save(string settingText)
        {
            using (StreamWriter sw = new StreamWriter(AppSettingFilePath))
            {
                sw.Write(Encryption(settingText));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual string Load()
        {
            using (StreamReader sr = new StreamReader(AppSettingFilePath))
            {
                return Decrypt(sr.ReadToEnd());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool SaveCloneToService()
        {
            // Saving Current onto itself is refused and reported as false.
            if (this == _cur)
                return false;

            var type = typeof(T);

            List<UsedAttribute> changedAttributes = new List<UsedAttribute>();
            foreach (var key in DictionaryData.Keys)
            {
                // Only keys present in the clone are compared, so entries absent from the clone
                // keep Current's values; Equals also handles nulls on either side.
                if (!_cur.DictionaryData.ContainsKey(key) ||
                    !Equals(_cur.DictionaryData[key], DictionaryData[key]))
                {
                    _cur.DictionaryData[key] = DictionaryData[key];
                    // The key is a property name, so it is looked up as a property of T to read
                    // its UsedAttribute.
                    var attributes = type.GetProperty(key).GetCustomAttributes(typeof(UsedAttribute), true);
                    foreach (UsedAttribute item in attributes)
                    {
                        changedAttributes.Add(item);
                    }
                }
            }

            // Notifications run only after every changed value is merged, so a handler reading
            // Current sees the full new state.
            foreach (var item in changedAttributes)
            {
                ExecuteUsedChanged(item);
            }

            // Serializes the clone's public properties, which read through GetUsedProp.
            Save(Newtonsoft.Json.JsonConvert.SerializeObject(this));

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ISingletonService ISingletonService.GetServiceClone()
        {
            return this.GetServiceClone();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string Encryption(string plaintext)
        {
            return plaintext.Protect();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string Decrypt(string ciphertext)
        {
            return ciphertext.Unprotect();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReloadSetting()
        {
            // Existing references to the old instance keep their old data; only later reads of
            // Current see the reloaded one.
            _cur = null;
            InitService();
        }

        public abstract void ExecuteUsedChanged(UsedAttribute attr);

        public abstract void ResetToDefault();
    }
}
