/*
 * Four spreadsheet update modes, with None as the zero default.
 */
namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms }
}
