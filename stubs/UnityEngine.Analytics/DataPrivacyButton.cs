// Stand-in for Unity Analytics DataPrivacyButton: a plain Button (the game only holds a reference to it).
namespace UnityEngine.Analytics
{
	public class DataPrivacyButton : UnityEngine.UI.Button
	{
	}
}
