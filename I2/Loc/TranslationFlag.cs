/*
 * Byte-sized translation flags on distinct bits, Normal as 1 and AutoTranslated as 2.
 */
namespace I2.Loc
{
	public enum TranslationFlag : byte {Normal=0x01, AutoTranslated=0x02}
}
