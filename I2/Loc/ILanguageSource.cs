/*
 * Declares a contract for objects exposing a readable and writable LanguageSourceData property.
 */
namespace I2.Loc
{
    public interface ILanguageSource
    {
        LanguageSourceData SourceData { get; set; }
    }
}
