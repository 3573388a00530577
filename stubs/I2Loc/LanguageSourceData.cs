// Stand-in for I2.Loc.LanguageSourceData (I2 Localization's term store), read from a plain JSON term file:
// {"languages":[{"code":"en","name":"English"},...],"terms":{"term":{"en":"...","zh":"..."},...}}
using System.Collections.Generic;
using Newtonsoft.Json;

namespace I2.Loc
{
    public class LanguageSourceData
    {
        public List<LanguageData> languages = new List<LanguageData>();
        public Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();

        public static LanguageSourceData FromJson(string _json)
        {
            var source = JsonConvert.DeserializeObject<LanguageSourceData>(_json) ?? new LanguageSourceData();
            source.languages ??= new List<LanguageData>();
            source.terms ??= new Dictionary<string, Dictionary<string, string>>();
            return source;
        }

        // the term's text in that language; a missing or empty entry has none
        public bool TryGetTranslation(string _term, string _languageCode, out string _translation)
        {
            _translation = null;
            if (_term == null || !terms.TryGetValue(_term, out var texts) || texts == null)
                return false;
            return texts.TryGetValue(_languageCode, out _translation) && !string.IsNullOrEmpty(_translation);
        }
    }

    public class LanguageData
    {
        public string code;
        public string name;
    }
}
