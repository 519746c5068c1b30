// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): one local user, signed in by Google Play Games; each reported score and progress is logged and answered true.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		string id { get; }
	}

	internal class LocalUser : ILocalUser
	{
		public bool authenticated { get; internal set; }
		public string userName { get { return "Player"; } }
		public string id { get { return "local"; } }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		internal static readonly LocalUser user = new LocalUser();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			Debug.Log("Social: score " + board + " " + score);
			if (callback != null)
				callback(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Debug.Log("Social: progress " + achievementID + " " + progress);
			if (callback != null)
				callback(true);
		}
	}
}
