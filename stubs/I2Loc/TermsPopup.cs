// Stand-in for I2 Localization TermsPopup: inspector attribute marking a string field as a term (no effect here).
using UnityEngine;

namespace I2.Loc
{
	public class TermsPopup : PropertyAttribute
	{
		public string Filter;

		public TermsPopup(string filter = "")
		{
			Filter = filter;
		}
	}
}
