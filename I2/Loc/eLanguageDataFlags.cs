/*
 * Language data states on distinct bits 1, 2 and 4, so they can be ORed together.
 */
namespace I2.Loc
{
	public enum eLanguageDataFlags { DISABLED=0x1,  KEEP_LOADED=0x2,  NOT_LOADED=0x4 }
}
