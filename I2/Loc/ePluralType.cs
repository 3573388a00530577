/*
 * Six plural categories numbered from zero, Zero through Plural in order.
 */
namespace I2.Loc
{
	public enum ePluralType { Zero, One, Two, Few, Many, Plural }
}
