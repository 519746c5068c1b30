/*
 * Declares a contract for looking up parameter values and the modes for applying spreadsheet
 * updates.
 */
using UnityEngine;


namespace I2.Loc
{
    public interface ILocalizationParamsManager
    {
        string GetParameterValue( string Param );
    }
	
	public enum eSpreadsheetUpdateMode { None, Replace, Merge, AddNewTerms }
}
