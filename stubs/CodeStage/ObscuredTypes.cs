// Stand-in for CodeStage Anti-Cheat Toolkit obscured types: plain [Serializable] values with the conversions and operators the game uses.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>, IFormattable
	{
		/// <summary>
		/// Unlike Anti-Cheat Toolkit, which keeps the value encrypted with a random key, this field
		/// holds the plain number, as the long and bool structs below do, so nothing here ever
		/// reports to ObscuredCheatingDetector.
		/// </summary>
		[SerializeField]
		private int hiddenValue;

		private ObscuredInt(int value)
		{
			hiddenValue = value;
		}

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.hiddenValue; }
		public static ObscuredInt operator ++(ObscuredInt input) { return new ObscuredInt(input.hiddenValue + 1); }
		public static ObscuredInt operator --(ObscuredInt input) { return new ObscuredInt(input.hiddenValue - 1); }

		public bool Equals(ObscuredInt other) { return hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return obj is ObscuredInt && Equals((ObscuredInt)obj); }
		public override int GetHashCode() { return hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return hiddenValue.ToString(format, provider); }
	}

	[Serializable]
	public struct ObscuredLong : IEquatable<ObscuredLong>, IFormattable
	{
		[SerializeField]
		private long hiddenValue;

		private ObscuredLong(long value)
		{
			hiddenValue = value;
		}

		public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
		public static implicit operator long(ObscuredLong value) { return value.hiddenValue; }

		public bool Equals(ObscuredLong other) { return hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return obj is ObscuredLong && Equals((ObscuredLong)obj); }
		public override int GetHashCode() { return hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue.ToString(); }
		public string ToString(string format, IFormatProvider provider) { return hiddenValue.ToString(format, provider); }
	}

	[Serializable]
	public struct ObscuredBool : IEquatable<ObscuredBool>
	{
		[SerializeField]
		private bool hiddenValue;

		private ObscuredBool(bool value)
		{
			hiddenValue = value;
		}

		public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
		public static implicit operator bool(ObscuredBool value) { return value.hiddenValue; }

		public bool Equals(ObscuredBool other) { return hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return obj is ObscuredBool && Equals((ObscuredBool)obj); }
		public override int GetHashCode() { return hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue.ToString(); }
	}
}
