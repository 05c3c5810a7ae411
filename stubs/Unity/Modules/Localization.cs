// Stand-in for Unity's Localization package, UnityEngine.Localization, .Settings and .Tables (not
// rebuilt). One string table per locale, which a host may fill (StringTable.AddEntry; table names are not told
// apart); a key with no entry comes back as itself.
// Locales: French "fr" and English "en" (index 1, as src expects), English selected.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine
{
    public enum SystemLanguage { English = 10, French = 14 }
}

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public LocaleIdentifier(SystemLanguage systemLanguage) : this(systemLanguage switch { SystemLanguage.English => "en", SystemLanguage.French => "fr", _ => "" }) { }
        public string Code { get; }
        public CultureInfo CultureInfo => string.IsNullOrEmpty(Code) ? null : CultureInfo.GetCultureInfo(Code);
        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public static implicit operator LocaleIdentifier(SystemLanguage language) => new LocaleIdentifier(language);
    }

    public class Locale : ScriptableObject
    {
        [SerializeField] LocaleIdentifier m_Identifier;
        public LocaleIdentifier Identifier { get => m_Identifier; set => m_Identifier = value; }
        public static Locale CreateLocale(LocaleIdentifier identifier) => new Locale { m_Identifier = identifier, name = identifier.Code };
    }

    [Serializable]
    public class LocalizedString
    {
        [SerializeField] TableReference m_TableReference;
        [SerializeField] TableEntryReference m_TableEntryReference;

        public LocalizedString() { }
        public TableReference TableReference { get => m_TableReference; set => m_TableReference = value; }
        public TableEntryReference TableEntryReference { get => m_TableEntryReference; set => m_TableEntryReference = value; }
        public bool IsEmpty => TableReference.ReferenceType == TableReference.Type.Empty || TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        public string GetLocalizedString(params object[] arguments) =>
            LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference, null, FallbackBehavior.UseProjectSettings, arguments);
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference
    {
        public enum Type { Empty, Guid, Name }

        [SerializeField] string m_TableCollectionName;
        public Type ReferenceType => string.IsNullOrEmpty(m_TableCollectionName) ? Type.Empty : Type.Name;
        public static implicit operator TableReference(string tableCollectionName) => new TableReference { m_TableCollectionName = tableCollectionName };
    }

    [Serializable]
    public struct TableEntryReference
    {
        public enum Type { Empty, Key, Id }

        [SerializeField] string m_Key;
        [SerializeField] long m_KeyId;
        public Type ReferenceType => !string.IsNullOrEmpty(m_Key) ? Type.Key : m_KeyId != 0 ? Type.Id : Type.Empty;
        /// <summary>
        /// An Id reference is looked up with its number written as a key, so it finds only an entry
        /// added under that text, while Unity matches the entry's key id.
        /// </summary>
        internal string Text => ReferenceType == Type.Key ? m_Key : ReferenceType == Type.Id ? m_KeyId.ToString() : "";
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { m_Key = key };
    }

    public class StringTableEntry
    {
        internal StringTableEntry(string key, string value) { Key = key; Value = value; }
        public string Key { get; }
        public string Value { get; }
        public string GetLocalizedString(params object[] args) => LocalizedStringDatabase.Format(Value, args);
    }

    public class StringTable : ScriptableObject
    {
        readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        /// <summary>
        /// Returns the stored entry through GetEntry, which never gives null for a missing key,
        /// while Unity's gives null.
        /// </summary>
        public StringTableEntry AddEntry(string key, string localized) { entries[key] = localized; return GetEntry(key); }
        // A key with no entry has one whose text is the key.
        public StringTableEntry GetEntry(string key) => new StringTableEntry(key, entries.TryGetValue(key, out var v) ? v : key);
    }
}

namespace UnityEngine.Localization.Settings
{
    public enum FallbackBehavior { UseProjectSettings }

    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier.Code == id.Code);
    }

    public class LocalizedStringDatabase
    {
        internal static string Format(string text, object[] args) => args == null || args.Length == 0 ? text : string.Format(text, args);

        readonly Dictionary<string, StringTable> tables = new Dictionary<string, StringTable>();

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments) =>
            GetTable(tableReference, locale).GetEntry(tableEntryReference.Text).GetLocalizedString(arguments);

        public string GetLocalizedString(TableEntryReference tableEntryReference, Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings, params object[] arguments) =>
            GetLocalizedString(default, tableEntryReference, locale, fallbackBehavior, arguments);

        // The table of the locale given, else of the selected one.
        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            string code = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier.Code ?? "";
            if (!tables.TryGetValue(code, out var table)) tables[code] = table = new StringTable();
            return table;
        }
    }

    public class LocalizationSettings : ScriptableObject
    {
        static LocalesProvider locales;

        static LocalizationSettings()
        {
            EngineHost.onReset += Init;
            Init();
        }

        static void Init()
        {
            locales = new LocalesProvider();
            locales.Locales.Add(Locale.CreateLocale("fr"));
            locales.Locales.Add(Locale.CreateLocale("en"));
            ProjectLocale = SelectedLocale = locales.Locales[1];
            StringDatabase = new LocalizedStringDatabase();
        }

        /// <summary>
        /// Setting it only stores the locale and raises no change event, while Unity raises
        /// SelectedLocaleChanged.
        /// </summary>
        public static Locale SelectedLocale { get; set; }
        public static Locale ProjectLocale { get; set; }
        public static ILocalesProvider AvailableLocales => locales;
        public static LocalizedStringDatabase StringDatabase { get; set; }
    }
}
