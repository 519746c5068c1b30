// Stand-in for I2 Localization LocalizationParamsManager: named values that fill {[NAME]} in the Localize texts on its object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
	public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
	{
		[Serializable]
		public struct ParamValue
		{
			public string Name;
			public string Value;
		}

		/// <summary>
		/// Unlike I2, a manager cannot be made global here, so it serves only calls whose root is
		/// its own object.
		/// </summary>
		public List<ParamValue> _Params = new List<ParamValue>();

		public string GetParameterValue(string Param)
		{
			foreach (ParamValue p in _Params)
				if (p.Name == Param)
					return p.Value;
			return null;
		}

		public void SetParameterValue(string ParamName, string Value, bool localize = true)
		{
			int index = _Params.FindIndex(p => p.Name == ParamName);
			var param = new ParamValue { Name = ParamName, Value = Value };
			if (index >= 0)
				_Params[index] = param;
			else
				_Params.Add(param);
			if (localize)
				OnLocalize();
		}

		public void OnLocalize()
		{
			Localize localize = GetComponent<Localize>();
			if (localize != null)
				localize.OnLocalize(true);
		}
	}
}
