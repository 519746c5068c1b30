/*
 * Names the IL2CPP runtime checks that Il2CppSetOption attributes can switch off.
 */
namespace Unity.IL2CPP.CompilerServices
{
	public enum Option
	{
		NullChecks = 1,
		ArrayBoundsChecks = 2,
		DivideByZeroChecks = 3
	}
}
