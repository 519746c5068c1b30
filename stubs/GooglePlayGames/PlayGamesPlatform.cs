// Stand-in for Google Play Games: sign-in answers at once with a local player; saved games are files in <persistentDataPath>/cloud.
using System;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		private static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
					instance = new PlayGamesPlatform();
				return instance;
			}
		}

		public ISavedGameClient SavedGame { get; private set; }

		private PlayGamesPlatform()
		{
			SavedGame = new FileSavedGameClient();
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			if (instance == null)
				instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public void Authenticate(Action<bool> callback)
		{
			Social.user.authenticated = true;
			if (callback != null)
				callback(true);
		}

		/// <summary>
		/// Play Games uses this to place its sign-in and achievement popups; here it has no effect.
		/// </summary>
		public void SetGravityForPopups(Gravity gravity)
		{
		}
	}

	// Each saved game is the file cloud/<name>; callbacks run at once.
	internal class FileSavedGameClient : ISavedGameClient
	{
		private class Metadata : ISavedGameMetadata
		{
			public bool IsOpen { get; set; }
			public string Filename { get; set; }
		}

		private static string PathOf(string filename)
		{
			return Path.Combine(Application.persistentDataPath, "cloud", filename);
		}

		/// <summary>
		/// The data source and conflict strategy are ignored: with one local file per name, there
		/// is never a conflict to resolve and no network to read from.
		/// </summary>
		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!Social.user.authenticated)
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			if (string.IsNullOrEmpty(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			callback(SavedGameRequestStatus.Success, new Metadata { IsOpen = true, Filename = filename });
		}

		// A saved game never written reads as empty.
		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			if (metadata == null || !metadata.IsOpen)
			{
				completedCallback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			string path = PathOf(metadata.Filename);
			completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}

		// Committing closes the saved game, as Play Games does.
		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (metadata == null || !metadata.IsOpen)
			{
				callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			string path = PathOf(metadata.Filename);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, updatedBinaryData ?? new byte[0]);
			callback(SavedGameRequestStatus.Success, new Metadata { IsOpen = false, Filename = metadata.Filename });
		}

		public void Delete(ISavedGameMetadata metadata)
		{
			if (metadata == null)
				return;
			string path = PathOf(metadata.Filename);
			if (File.Exists(path))
				File.Delete(path);
		}
	}
}
