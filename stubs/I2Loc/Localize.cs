// Stand-in for I2 Localization Localize component: translates its term, runs the LocalizeEvent callbacks, fills {[PARAM]}s and sets the text on its object.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace I2.Loc
{
	public class Localize : MonoBehaviour
	{
		// The enabled components, re-localized when the language changes.
		internal static readonly List<Localize> active = new List<Localize>();

		// Set while LocalizeEvent runs: a callback may read and replace MainTranslation.
		public static string MainTranslation;
		public static Localize CurrentLocalizeComponent;

		public string mTerm = string.Empty;
		public UnityEvent LocalizeEvent = new UnityEvent();

		public string Term
		{
			get { return mTerm; }
			set { SetTerm(value); }
		}

		void OnEnable()
		{
			if (!active.Contains(this))
				active.Add(this);
			OnLocalize();
		}

		void Start()
		{
			OnLocalize();
		}

		void OnDisable()
		{
			active.Remove(this);
		}

		public void SetTerm(string primary)
		{
			if (!string.IsNullOrEmpty(primary))
				mTerm = primary;
			OnLocalize(true);
		}

		// A term missing from the data shows the term itself.
		public void OnLocalize(bool Force = false)
		{
			if (!Force && (!enabled || !gameObject.activeInHierarchy))
				return;
			if (string.IsNullOrEmpty(mTerm))
				return;

			MainTranslation = LocalizationManager.GetTranslation(mTerm) ?? mTerm;
			CurrentLocalizeComponent = this;
			LocalizeEvent.Invoke();
			LocalizationManager.ApplyLocalizationParams(ref MainTranslation, gameObject);

			var tmp = GetComponent<TMPro.TMP_Text>();
			if (tmp != null)
			{
				tmp.text = MainTranslation;
			}
			else
			{
				var text = GetComponent<UnityEngine.UI.Text>();
				if (text != null)
					text.text = MainTranslation;
			}
		}
	}
}
