// Stand-in for I2 Localization LocalizationManager: looks terms up in Resources/I2Languages.json; the language is kept in PlayerPrefs "I2 Language".
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace I2.Loc
{
	public class TermData
	{
		public string Term;
		public string[] Languages;
	}

	public static class LocalizationManager
	{
		private const string PrefKeyLanguage = "I2 Language";
		private const string DataFile = "I2Languages.json";

		public delegate void OnLocalizeCallback();
		public static event OnLocalizeCallback OnLocalizeEvent;

		private static List<string> languageNames;
		private static List<string> languageCodes;
		private static List<TermData> termList;
		private static Dictionary<string, TermData> terms;
		private static string currentLanguage;

		public static string CurrentLanguage
		{
			get
			{
				EnsureLoaded();
				return currentLanguage;
			}
			set
			{
				EnsureLoaded();
				if (!languageNames.Contains(value) || value == currentLanguage)
					return;
				currentLanguage = value;
				PlayerPrefs.SetString(PrefKeyLanguage, value);
				LocalizeAll(true);
			}
		}

		public static string CurrentLanguageCode
		{
			get
			{
				EnsureLoaded();
				return languageCodes[languageNames.IndexOf(currentLanguage)];
			}
			set
			{
				string language = GetLanguageFromCode(value);
				if (language != null)
					CurrentLanguage = language;
			}
		}

		public static string GetLanguageFromCode(string Code, bool exactMatch = true)
		{
			EnsureLoaded();
			if (string.IsNullOrEmpty(Code))
				return null;
			for (int i = 0; i < languageCodes.Count; i++)
				if (string.Equals(languageCodes[i], Code, StringComparison.OrdinalIgnoreCase))
					return languageNames[i];
			if (!exactMatch)
			{
				// "en-US" matches "en" and the other way round
				string shortCode = Code.Split('-')[0];
				for (int i = 0; i < languageCodes.Count; i++)
					if (string.Equals(languageCodes[i].Split('-')[0], shortCode, StringComparison.OrdinalIgnoreCase))
						return languageNames[i];
			}
			return null;
		}

		/// <summary>
		/// In I2, a language can be listed yet disabled; here, every language in the data counts as
		/// enabled.
		/// </summary>
		public static bool IsLanguageEnabled(string Language)
		{
			EnsureLoaded();
			return languageNames.Contains(Language);
		}

		public static TermData GetTermData(string term)
		{
			EnsureLoaded();
			TermData data;
			if (string.IsNullOrEmpty(term) || !terms.TryGetValue(term, out data))
				return null;
			return data;
		}

		// The full names of the terms whose category (the text before the last '/') is Category; all terms when null.
		public static List<string> GetTermsList(string Category = null)
		{
			EnsureLoaded();
			var list = new List<string>();
			foreach (TermData data in termList)
			{
				if (Category == null || GetCategoryFromFullTerm(data.Term) == Category)
					list.Add(data.Term);
			}
			return list;
		}

		/// <summary>
		/// FixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are ignored, so right-to-left text
		/// comes back as stored, while I2 reorders it for display.
		/// </summary>
		public static bool TryGetTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			Translation = null;
			TermData data = GetTermData(Term);
			if (data == null)
				return false;

			int index = languageNames.IndexOf(overrideLanguage ?? currentLanguage);
			if (index >= 0 && index < data.Languages.Length && !string.IsNullOrEmpty(data.Languages[index]))
				Translation = data.Languages[index];
			else if (data.Languages.Length > 0)
				Translation = data.Languages[0];
			if (Translation == null)
				return false;

			if (applyParameters)
				ApplyLocalizationParams(ref Translation, localParametersRoot, allowLocalizedParameters);
			return true;
		}

		// A term that is not in the data gives null.
		public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			string translation;
			TryGetTranslation(Term, out translation, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
			return translation;
		}

		public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null, bool allowLocalizedParameters = true)
		{
			return GetTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage, allowLocalizedParameters);
		}

		// Replaces each {[NAME]} with the value a parameters manager on root gives for NAME; unknown names stay as they are.
		public static void ApplyLocalizationParams(ref string translation, GameObject root, bool allowLocalizedParameters = true)
		{
			// Only parameter managers on root are asked, and values go in as written, with
			// allowLocalizedParameters ignored; I2 also asks its global parameter managers and can
			// translate a value that names a term. A null root replaces nothing.
			if (translation == null || root == null)
				return;
			int start = 0;
			while ((start = translation.IndexOf("{[", start, StringComparison.Ordinal)) >= 0)
			{
				int end = translation.IndexOf("]}", start, StringComparison.Ordinal);
				if (end < 0)
					break;
				string value = GetLocalizationParam(translation.Substring(start + 2, end - start - 2), root);
				if (value == null)
				{
					start = end + 2;
					continue;
				}
				translation = translation.Substring(0, start) + value + translation.Substring(end + 2);
				start += value.Length;
			}
		}

		private static string GetLocalizationParam(string param, GameObject root)
		{
			foreach (MonoBehaviour behaviour in root.GetComponents<MonoBehaviour>())
			{
				var manager = behaviour as ILocalizationParamsManager;
				if (manager == null)
					continue;
				string value = manager.GetParameterValue(param);
				if (value != null)
					return value;
			}
			return null;
		}

		public static void LocalizeAll(bool Force = false)
		{
			foreach (Localize localize in Localize.active.ToArray())
			{
				if (localize != null)
					localize.OnLocalize(Force);
			}
			if (OnLocalizeEvent != null)
				OnLocalizeEvent();
		}

		private static string GetCategoryFromFullTerm(string FullTerm)
		{
			int index = FullTerm.LastIndexOfAny(new[] { '/', '\\' });
			return index < 0 ? "Default" : FullTerm.Substring(0, index);
		}

		private static void EnsureLoaded()
		{
			if (terms != null)
				return;
			languageNames = new List<string>();
			languageCodes = new List<string>();
			termList = new List<TermData>();
			terms = new Dictionary<string, TermData>();

			string path = FindDataFile();
			if (path != null)
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path, Encoding.UTF8)))
				{
					JsonElement root = doc.RootElement;
					foreach (JsonElement language in root.GetProperty("languages").EnumerateArray())
					{
						languageNames.Add(language.GetProperty("name").GetString());
						languageCodes.Add(language.GetProperty("code").GetString());
					}
					foreach (JsonElement term in root.GetProperty("terms").EnumerateArray())
					{
						var texts = new List<string>();
						foreach (JsonElement text in term.GetProperty("languages").EnumerateArray())
							texts.Add(text.ValueKind == JsonValueKind.String ? text.GetString() : null);
						var data = new TermData { Term = term.GetProperty("term").GetString(), Languages = texts.ToArray() };
						if (!terms.ContainsKey(data.Term))
							termList.Add(data);
						terms[data.Term] = data;
					}
				}
			}
			else
			{
				Debug.LogWarning("I2 Localization: " + DataFile + " not found, no terms loaded");
			}
			if (languageNames.Count == 0)
			{
				languageNames.Add("English");
				languageCodes.Add("en");
			}

			string saved = PlayerPrefs.GetString(PrefKeyLanguage, "");
			currentLanguage = languageNames.Contains(saved) ? saved : languageNames[0];
		}

		// Beside the program (Resources/ is copied there), else in the source folder above it.
		private static string FindDataFile()
		{
			string path = Path.Combine(AppContext.BaseDirectory, "Resources", DataFile);
			if (File.Exists(path))
				return path;
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					path = Path.Combine(dir.FullName, "Resources", DataFile);
					if (File.Exists(path))
						return path;
				}
			}
			return null;
		}
	}
}
