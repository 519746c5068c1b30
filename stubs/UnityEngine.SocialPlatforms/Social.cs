// Stand-in for Unity's Social API (UnityEngine.Social, UnityEngine.SocialPlatforms): one local user, signed in by Google Play Games; reported scores and progress are recorded and answered true.
using System;
using System.Collections.Generic;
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

		// Each report as "score <leaderboard> <value>" or "progress <achievement> <percent>", oldest first.
		public static readonly List<string> reports = new List<string>();

		public static ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			reports.Add("score " + board + " " + score);
			if (callback != null)
				callback(true);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			reports.Add("progress " + achievementID + " " + progress);
			if (callback != null)
				callback(true);
		}
	}
}
