// Stand-in for the Google Play Games plugin (sign-in, achievements, saved games), written from what src/ calls; the "cloud" is a folder under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null) instance = new PlayGamesPlatform();
				return instance;
			}
		}

		// Makes this platform Social.Active.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		bool authenticated;
		readonly SavedGameClient savedGame = new SavedGameClient();

		PlayGamesPlatform() { }

		// The folder that plays the player's Google account.
		internal static string cloudPath
		{
			get { return Path.Combine(Application.persistentDataPath, "GooglePlayGames"); }
		}

		public ISavedGameClient SavedGame { get { return savedGame; } }

		public bool IsAuthenticated() { return authenticated; }

		// Sign-in always succeeds, as the local player.
		public void Authenticate(Action<bool> callback)
		{
			// The callback runs before Authenticate returns; the plugin reports sign-in later,
			// once the account has answered.
			authenticated = true;
			if (callback != null) callback(true);
		}

		public void SignOut()
		{
			authenticated = false;
		}

		// Null while signed out; otherwise the achievement, locked until ReportProgress reaches 100.
		public Achievement GetAchievement(string achievementId)
		{
			if (!IsAuthenticated()) return null;
			return new Achievement(achievementId, unlockedAchievements().Contains(achievementId));
		}

		public void ReportProgress(string achievementId, double progress, Action<bool> callback)
		{
			bool success = IsAuthenticated();
			// Progress below 100 is dropped but still reports success while signed in, whereas the
			// plugin uses such values to reveal an achievement or to step an incremental one.
			if (success && progress >= 100.0)
			{
				List<string> unlocked = unlockedAchievements();
				if (!unlocked.Contains(achievementId))
				{
					unlocked.Add(achievementId);
					Directory.CreateDirectory(cloudPath);
					File.WriteAllLines(achievementsFile, unlocked.ToArray());
				}
			}
			if (callback != null) callback(success);
		}

		// No screen: logs the unlocked achievements.
		public void ShowAchievementsUI(Action<UIStatus> callback)
		{
			if (!IsAuthenticated())
			{
				if (callback != null) callback(UIStatus.NotAuthorized);
				return;
			}
			List<string> unlocked = unlockedAchievements();
			Debug.Log("Achievements unlocked: " + unlocked.Count);
			foreach (string id in unlocked) Debug.Log("Achievement: " + id);
			if (callback != null) callback(UIStatus.Valid);
		}

		static string achievementsFile { get { return Path.Combine(cloudPath, "achievements.txt"); } }

		static List<string> unlockedAchievements()
		{
			if (!File.Exists(achievementsFile)) return new List<string>();
			return new List<string>(File.ReadAllLines(achievementsFile));
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum UIStatus
	{
		Valid,
		NotAuthorized,
	}

	public enum DataSource
	{
		ReadCacheOrNetwork,
	}

	public class Achievement
	{
		public Achievement(string id, bool isUnlocked)
		{
			Id = id;
			IsUnlocked = isUnlocked;
		}

		public string Id { get; private set; }
		public bool IsUnlocked { get; private set; }
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public enum SelectUIStatus
	{
		SavedGameSelected,
		AuthenticationError,
	}

	public enum SavedGameRequestStatus
	{
		Success,
		AuthenticationError,
		BadInputError,
	}

	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime,
	}

	public interface ISavedGameMetadata
	{
		string Filename { get; }
		string Description { get; }
	}

	public class SavedGameMetadataUpdate
	{
		public bool IsDescriptionUpdated { get; private set; }
		public string UpdatedDescription { get; private set; }

		public class Builder
		{
			bool descriptionUpdated;
			string description;

			public Builder WithUpdatedDescription(string description)
			{
				this.description = description;
				descriptionUpdated = true;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { IsDescriptionUpdated = descriptionUpdated, UpdatedDescription = description };
			}
		}
	}

	public interface ISavedGameClient
	{
		void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback);
		void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	// Each saved game is two files in the cloud folder: <name>.bytes (the data) and <name>.txt (the description).
	class SavedGameClient : ISavedGameClient
	{
		class Metadata : ISavedGameMetadata
		{
			public string Filename { get; set; }
			public string Description { get; set; }
		}

		static string folder { get { return Path.Combine(PlayGamesPlatform.cloudPath, "SavedGames"); } }
		static string dataFile(string name) { return Path.Combine(folder, name + ".bytes"); }
		static string descriptionFile(string name) { return Path.Combine(folder, name + ".txt"); }

		static Metadata metadata(string name)
		{
			string desc = File.Exists(descriptionFile(name)) ? File.ReadAllText(descriptionFile(name)) : "";
			return new Metadata { Filename = name, Description = desc };
		}

		// Answers at once with the newest saved game, or with "create new" (an empty filename) when there is none.
		public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback)
		{
			if (!PlayGamesPlatform.Instance.IsAuthenticated())
			{
				callback(SelectUIStatus.AuthenticationError, null);
				return;
			}
			// The title, the count and the create and delete flags are ignored, and the callback
			// runs before this method returns, whereas the plugin shows a picker and answers later
			// with the player's choice.
			string newest = null;
			DateTime newestTime = DateTime.MinValue;
			if (Directory.Exists(folder))
			{
				foreach (string path in Directory.GetFiles(folder, "*.bytes"))
				{
					DateTime time = File.GetLastWriteTimeUtc(path);
					if (newest == null || time > newestTime)
					{
						newest = Path.GetFileNameWithoutExtension(path);
						newestTime = time;
					}
				}
			}
			callback(SelectUIStatus.SavedGameSelected, newest == null ? new Metadata { Filename = "", Description = "" } : metadata(newest));
		}

		public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!PlayGamesPlatform.Instance.IsAuthenticated())
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			// The source and the strategy are ignored: with a single local copy there is never a
			// conflict to resolve, and the callback runs at once instead of after a network round
			// trip.
			if (string.IsNullOrEmpty(filename))
			{
				callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			callback(SavedGameRequestStatus.Success, metadata(filename));
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> callback)
		{
			if (!PlayGamesPlatform.Instance.IsAuthenticated())
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			if (metadata == null || string.IsNullOrEmpty(metadata.Filename))
			{
				callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			string path = dataFile(metadata.Filename);
			callback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			if (!PlayGamesPlatform.Instance.IsAuthenticated())
			{
				callback(SavedGameRequestStatus.AuthenticationError, null);
				return;
			}
			// Any metadata with a filename is accepted and can be committed again, whereas the
			// plugin commits only a saved game that is open and closes it afterwards.
			if (metadata == null || string.IsNullOrEmpty(metadata.Filename) || updatedBinaryData == null)
			{
				callback(SavedGameRequestStatus.BadInputError, null);
				return;
			}
			Directory.CreateDirectory(folder);
			if (updateForMetadata != null && updateForMetadata.IsDescriptionUpdated)
			{
				File.WriteAllText(descriptionFile(metadata.Filename), updateForMetadata.UpdatedDescription ?? "");
			}
			File.WriteAllBytes(dataFile(metadata.Filename), updatedBinaryData);
			callback(SavedGameRequestStatus.Success, SavedGameClient.metadata(metadata.Filename));
		}
	}
}
