/*
 * Declares plural-form categories and power-of-two language state flags, which combine bitwise.
 */
using UnityEngine;

namespace I2.Loc
{
	//--[ ENUMS ]-------------------------

	//---[ OPTIONS FLAGS ]----------------
	public enum ePluralType {Zero, One=1, Two, Few, Many, Plural};
	public enum eLanguageDataFlags { DISABLED=1, KEEP_LOADED=2, NOT_LOADED=4 };
}
