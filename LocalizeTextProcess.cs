/*
 * Post-processes a localized string according to LocalizeTextProcessType. NumberColor substitutes
 * a fixed hex color for {NumberColor} placeholders. NameStyle replaces the whole text with a
 * two-argument format pattern chosen by Game.I.nameStyle. Null or empty input is returned
 * unchanged.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class LocalizeTextProcess
{
    public static string PassProcess(string _str, LocalizeTextProcessType _type)
    {
        string final = _str;

        if (!string.IsNullOrEmpty(final))
        {
            switch (_type)
            {
                case LocalizeTextProcessType.NumberColor:
                    {
                        // The lazy match captures each brace body separately, so
                        // '{NumberColor}5{x}' yields NumberColor and x. Only NumberColor is
                        // replaced, and any other placeholder stays in the text.
                        var result = Regex.Matches(final, @"\{(.*?)\}");
                        List<string> strings = new List<string>();
                        foreach (Match match in result)
                        {
                            strings.Add(match.Groups[1].Value);
                        }

                        foreach (string color in strings)
                        {
                            string hex = "";
                            if (color == "NumberColor")
                            {
                                hex = "#BA984B";
                                final = final.Replace("{" + color + "}", hex);
                            }
                        }
                    }
                    break;
                case LocalizeTextProcessType.NameStyle:
                    {
                        // The incoming text is discarded. Greece gives argument 0, a dot, then
                        // argument 1, and Chinese gives argument 1 directly followed by argument
                        // 0. Any other style leaves the text unchanged.
                        switch (Game.I.nameStyle)
                        {
                            case NameStyle.Greece:
                                {
                                    final = "{0}.{1}";
                                }
                                break;

                            case NameStyle.Chinese:
                                {
                                    final = "{1}{0}";
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        return final;
    }
}
