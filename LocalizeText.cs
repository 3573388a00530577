using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ProtoBuf;

/// <summary>
/// A text shown in the current language. content is an I2 term or literal text (often a pattern
/// such as "{0}{1}"); Text translates it, runs process on it, puts the sub texts into their
/// {key} places and lets specialFormater fill what is left.
/// </summary>
public class LocalizeText
{
    public string content;
    public LocalizeTextProcessType? process;
    public ITextSpecialFormater specialFormater;
    public List<SerializableKeyValue<string, string>> localizeStrings;
    public List<SerializableKeyValue<string, LocalizeText>> localizeTexts;

    public LocalizeText()
    {
    }

    public LocalizeText(Data _data)
    {
        content = _data.content;
        process = _data.process;
        specialFormater = ITextSpecialFormater.Deserialize(_data.specialFormater);
        localizeStrings = _data.localizeStrings.ToList();
        localizeTexts = _data.localizeTexts.Select(a => new SerializableKeyValue<string, LocalizeText>(a.key, a.value == null ? null : new LocalizeText(a.value))).ToList();
    }

    /// <summary>
    /// Read again on every call, so a language change shows at once.
    /// </summary>
    public string Text
    {
        get
        {
            string text = content ?? "";
            // Text that is not a term stays as it is.
            if (text != "" && LocalizationManager.TryGetTranslation(text, out string translation))
            {
                text = translation;
            }

            // The process comes first: NameStyle replaces the text with a pattern for the sub texts.
            if (process.HasValue)
            {
                text = LocalizeTextProcess.PassProcess(text, process.Value);
            }

            if (localizeStrings != null)
            {
                foreach (var kvp in localizeStrings)
                {
                    text = text.Replace("{" + kvp.key + "}", kvp.value);
                }
            }

            if (localizeTexts != null)
            {
                foreach (var kvp in localizeTexts)
                {
                    text = text.Replace("{" + kvp.key + "}", kvp.value?.Text);
                }
            }

            // Last, so the formatter also sees the placeholders brought in by the sub texts.
            if (specialFormater != null)
            {
                text = specialFormater.Format(text);
            }

            return text;
        }
    }

    /// <summary>
    /// Lets a LocalizeText stand where a string is read; it also makes AddSubText(key, new() { ... })
    /// pick the LocalizeText overload.
    /// </summary>
    public static implicit operator string(LocalizeText _text)
    {
        return _text?.Text;
    }

    /// <summary>
    /// An interpolated string ($"{...}") shows the text itself.
    /// </summary>
    public override string ToString()
    {
        return Text;
    }

    public LocalizeText AddSubText(string _key, string _text)
    {
        localizeStrings ??= new List<SerializableKeyValue<string, string>>();
        localizeStrings.Add(new SerializableKeyValue<string, string>(_key, _text));
        return this;
    }

    public LocalizeText AddSubText(string _key, LocalizeText _text)
    {
        localizeTexts ??= new List<SerializableKeyValue<string, LocalizeText>>();
        localizeTexts.Add(new SerializableKeyValue<string, LocalizeText>(_key, _text));
        return this;
    }

    public Data Serialize()
    {
        return new Data()
        {
            content = content,
            process = process,
            specialFormater = specialFormater == null ? null : ITextSpecialFormater.Serialize(specialFormater),
            localizeStrings = localizeStrings?.ToList() ?? new List<SerializableKeyValue<string, string>>(),
            localizeTexts = localizeTexts?.Select(a => new SerializableKeyValue<string, Data>(a.key, a.value?.Serialize())).ToList() ?? new List<SerializableKeyValue<string, Data>>(),
        };
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public string content;
        [ProtoMember(2)]
        public LocalizeTextProcessType? process;
        [ProtoMember(3)]
        public ITextSpecialFormater.Data specialFormater;
        [ProtoMember(4)]
        public List<SerializableKeyValue<string, string>> localizeStrings = new List<SerializableKeyValue<string, string>>();
        [ProtoMember(5)]
        public List<SerializableKeyValue<string, Data>> localizeTexts = new List<SerializableKeyValue<string, Data>>();
    }
}
