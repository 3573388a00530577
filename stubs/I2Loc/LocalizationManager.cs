// Stand-in for I2.Loc.LocalizationManager (I2 Localization): the current language and the translation of terms,
// read from the term file Resources/I2Languages.json (format in LanguageSourceData.cs).
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        // raised after the current language changed
        public static event OnLocalizeCallback OnLocalizeEvent;

        public const string TermFilePath = "I2Languages";

        private static LanguageSourceData s_Source;
        private static LanguageData s_Current;

        // the term file is read on first use and starts in its first language; without it there are no languages and no terms
        private static LanguageSourceData Source
        {
            get
            {
                if (s_Source == null)
                {
                    var file = Resources.Load<TextAsset>(TermFilePath);
                    s_Source = file != null ? LanguageSourceData.FromJson(file.text) : new LanguageSourceData();
                    s_Current = s_Source.languages.Count > 0 ? s_Source.languages[0] : null;
                }
                return s_Source;
            }
        }

        private static LanguageData Current => Source.languages.Count > 0 ? s_Current : null;

        public static string CurrentLanguageCode
        {
            get => Current?.code;
            set => SetLanguage(Source.languages.Find(a => a.code == value));
        }

        // a language the term file does not list is ignored
        private static void SetLanguage(LanguageData _language)
        {
            if (_language == null || _language == s_Current)
                return;
            s_Current = _language;
            OnLocalizeEvent?.Invoke();
        }

        public static bool TryGetTranslation(string Term, out string Translation)
        {
            Translation = null;
            var current = Current;
            return current != null && Source.TryGetTranslation(Term, current.code, out Translation);
        }

        // null when the term has no text in the current language
        public static string GetTranslation(string Term) => TryGetTranslation(Term, out string translation) ? translation : null;

        public static string GetTermTranslation(string Term) => GetTranslation(Term);

        // a fresh start: the term file is read again and the listeners are dropped
        internal static void Reset()
        {
            s_Source = null;
            s_Current = null;
            OnLocalizeEvent = null;
        }
    }
}
