// Stand-in for I2 Localization SpecializationManager: picks the "[i2s_Name]" variant of a text (Touch on mobile, else PC), or the text before the first variant.
using UnityEngine;

namespace I2.Loc
{
	public static class SpecializationManager
	{
		public static string GetSpecializedText(string text, string specialization = null)
		{
			if (string.IsNullOrEmpty(text))
				return text;
			int first = text.IndexOf("[i2s_");
			if (first < 0)
				return text;
			if (specialization == null)
				specialization = Application.isMobilePlatform ? "Touch" : "PC";

			string tag = "[i2s_" + specialization + "]";
			int start = text.IndexOf(tag);
			if (start < 0)
				return text.Substring(0, first);
			start += tag.Length;
			int end = text.IndexOf("[i2s_", start);
			return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
		}
	}
}
