using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using CodeStage.AntiCheat.ObscuredTypes;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Bundles all profile data for written to disk. Supports multiple user profiles, switching profiles in real time
/// without reloading the entire app.
///
/// Largest data elements are the dictionary with progress, free-for-editing array of concepts seen by user.
/// </summary>
public class Profile
{
    public string id = string.Empty;

    /// <summary>
    /// Index of a name used for this profile. See the Profiles/Names group in localization first page.
    /// </summary>
    public int indexName = 1;

    /// <summary>
    /// Initial number of tickets given to each new user.
    /// </summary>
    public const int NEW_USER_TICKETS = 20;

    /// <summary>
    /// Volume of the background music from 0 to 1.
    /// </summary>
    public float volumeMusic = 0.75f;

    /// <summary>
    /// Volume of the particular sound from 0 to 1.
    /// </summary>
    public float volumeSounds = 1f;

    /// <summary>
    /// Current color set name.
    /// </summary>
    public string colorset = "normal";

    /// <summary>
    /// Number of tickets the player currently has.
    /// </summary>
    public ObscuredInt tickets = NEW_USER_TICKETS;

    /// <summary>
    /// In-game tickets collected during a single game (runtime only). Not saved in profile. Updated from <see cref="Ticket"/>, showing collected tickets
    /// after a level win.
    /// </summary>
    [NonSerialized] public ObscuredInt ticketsCollected = 0;

    /// <summary>
    /// Sets to true after a non-DEMO version is first run and "starter apartment" items have been granted.
    /// </summary>
    public ObscuredBool wasOwnerAwardGranted = false;

    /// <summary>
    /// Latest time this profile was saved. UTC time represented by <see cref="DateTime.ToUniversalTime"/> as Ticks.
    /// </summary>
    private long timeSaved;

    public InfiniteGame infinite = new InfiniteGame();

    /// <summary>
    /// Last level that was played with <see cref="LevelManager.StartLevel(LevelAsset,System.Action)"/>.
    /// </summary>
    [NonSerialized] public LevelAsset levelLastPlayed;

    private Dictionary<string, LevelProgress> progress = new Dictionary<string, LevelProgress>();

    private Dictionary<int, World.Progress> wprogress = new Dictionary<int, World.Progress>();

    private Dictionary<string, Achievement.Progress> aprogress = new Dictionary<string, Achievement.Progress>();

    private List<string> conceptsSeen = new List<string>(4);

    /// <summary>
    /// Flag that means all regular puzzles and worlds are unlocked. Puzzles will appear but nor solved.
    /// </summary>
    public ObscuredBool unlocked = false;

    public const int NAME_DEMO_MODE = 1000;

    protected Profile(string uid)
    {
        id = uid;
    }

    private const int FILE_VERSION = 11;
    private const string filenameBase = "UPup13374rMy";
    /// <summary>
    /// Empty or "default" IDs map to the bare base file name. Any other ID gets "_" plus the ID.
    /// </summary>
    public string filenameSuffix => id == string.Empty || id == "default" ? string.Empty : "_" + id;

    private const string filenameInfBase = "UpUp133743v4r";
    public string filenameInfinityState => filenameInfBase + filenameSuffix;

    public static string pathLocalSaves => Application.persistentDataPath + Path.DirectorySeparatorChar;

    private static ListFast<Profile> loaded = new ListFast<Profile>();

    private static Profile _current;

    public static Profile current => _current;

    private static BinaryFormatter formatter = new BinaryFormatter { Binder = new SavedTypesBinder() };

    public delegate void OnCloudChange(Profile profile);

    public static event OnCloudChange onCloudChange;

    /// <summary>
    /// Localization group that holds the profile names.
    /// </summary>
    public const string NAME_GROUP = "Profiles/Names";

    /// <summary>
    /// Convenience/legacy method to load the profile for a unique user on demand. Returns true if loaded successfully.
    /// </summary>
    public static bool SelectByID(string uid)
    {
        // The first selection loads every profile from disk.
        if (loaded.Count == 0)
            LoadAllProfiles();

        var profile = FindByID(uid);
        if (profile != null) {
            _current = profile;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Generates a new unique ID and creates a new profile, and initializes new user presets. Saves and loads new profile (no need for further I/O).
    /// </summary>
    public static Profile AddNew(Profile profileToCopy = null)
    {
        // The tag follows the last loaded profile's tag, so the new file sorts after the existing
        // ones.
        string id = GenerateUID(nextSortingIndex);
        var p = new Profile(id);

        if(profileToCopy) {
            p.volumeMusic = profileToCopy.volumeMusic;
            p.volumeSounds = profileToCopy.volumeSounds;
        }

        // Written to disk before joining the loaded list.
        p.Save();
        loaded.Add(p);
        return p;
    }

    /// <summary>
    /// Finds a profile by its unique ID.
    /// </summary>
    public static Profile FindByID(string uid)
    {
        for(int i = 0; i < loaded.Count; i++)
            if (loaded[i].id == uid) return loaded[i];
        return null;
    }

    /// <summary>
    /// Finds a profile that has a specific the name index, which is unique to that user.
    /// </summary>
    /// <param name="indexName">Index name.</param>
    /// <param name="exclude">Skip this profile that we're checking for.</param>
    public static Profile FindByName(int indexName, Profile exclude = null)
    {
        for (int i = 0, cnt = loaded.Count; i < cnt; i++) {
            if ((object)loaded[i] != (object)exclude && loaded[i].indexName == indexName)
                return loaded[i];
        }
        return null;
    }

    public static int countProfiles {
        get { return loaded.Count; }
    }

    public static Profile GetByIndex(int index)
    {
        return index < loaded.Count ? loaded[index] : null;
    }

    /// <summary>
    /// Loads the profiles for all previous users on this device who play this game.
    /// </summary>
    public static void LoadAllProfiles()
    {
        try {
            LegacyUpgradeDefaultProfile();

            loaded.Clear();
            var dir = new DirectoryInfo(Application.persistentDataPath);

            // Only suffixed files match. The name sort orders profiles by their leading sorting
            // tag, and the first one becomes current.
            var files = dir.GetFiles(filenameBase + '_' + '*', SearchOption.TopDirectoryOnly);
            Array.Sort(files, (FileInfo f1, FileInfo f2) => f1.Name.CompareTo(f2.Name));

            // load each file by taking a UID from file itself
            foreach(var f in files) {
                // Generated UIDs contain no '.', so a real profile file never has an extension.
                if (f.Extension != string.Empty)
                    continue;

                string uid = f.Name.Substring(filenameBase.Length + 1);

                Profile dat = Load(uid);
                if (dat != null) {
                    loaded.Add(dat);
                    Debug.Log("Loaded profile ID: " + uid + "  [" + LocalizationManager.GetTranslation(NAME_GROUP + '/' + dat.indexName) + ']');
                }
            }
        }
        catch (Exception) {}

        // Guarantees at least one profile, so loaded[0] below is valid.
        if (loaded.Count == 0)
            AddNew(null);

        _current = loaded[0];

        // Cloud setup comes after local loading, so OnCloud_ShouldLoad compares against the
        // profiles on disk.
        Singleton<CloudSave>.Instance.Initialize(OnCloud_ShouldLoad, OnCloud_LoadProfile);
    }

    /// <summary>
    /// Converts a file that is missing an ID (from before v7.0 with random UIDS) into a default profile with its type set
    /// to legacy. Otherwise, its name becomes an GUID that's not possible to reach from the name selection screen.
    /// </summary>
    private static void LegacyUpgradeDefaultProfile()
    {
        try {
            string filepath = Application.persistentDataPath + Path.DirectorySeparatorChar + filenameBase; // no extension == no GUID ID
            if (File.Exists(filepath)) {
                // Index 0 gives tag 'A', so the upgraded profile sorts first. The infinity state
                // file is renamed to the same UID.
                var uid = GenerateUID(0);
                File.Move(filepath, filepath + '_' + uid);
                Debug.LogFormat("Legacy default profile found - assigned UID {0}", uid);

                string p2 = Application.persistentDataPath + Path.DirectorySeparatorChar + filenameInfBase;
                if (File.Exists(p2))
                    File.Move(p2, p2 + '_' + uid);
                // we don't worry about settings as other file settings are loaded upon upgrade of next Save() call.
            }
        } catch (Exception) { }
    }

    /// <summary>
    /// Lets `if (profile)` test for null.
    /// </summary>
    public static implicit operator bool(Profile profile)
    {
        return (profile != null);
    }

    public LevelProgress GetProgress(LevelAsset level)
    {
        // Null and test levels have no stored progress.
        if (level == null || level.isTestLevel)
            return null;
        LevelProgress q = null;
        progress.TryGetValue(level.guid, out q);
        return q;
    }

    public LevelProgress GetProgressOrInitialize(LevelAsset level)
    {
        // Null and test levels get a fresh progress that is never stored, so changes to it are
        // lost.
        if (level == null || level.isTestLevel)
            return new LevelProgress();
        LevelProgress q = null;
        if (progress.TryGetValue(level.guid, out q))
            return q;

        var lp = new LevelProgress();
        progress[level.guid] = lp;
        return lp;
    }

    public World.Progress GetProgress(World world)
    {
        World.Progress q = null;
        if (wprogress.TryGetValue(world.groupID, out q))
            return q;

        var w = new World.Progress(false);
        wprogress[world.groupID] = w;
        return w;
    }

    public Achievement.Progress GetProgress(Achievement achievement)
    {
        Achievement.Progress q = null;
        if (aprogress.TryGetValue(achievement.name, out q))
            return q;

        var a = new Achievement.Progress();
        aprogress[achievement.name] = a;
        return a;
    }

    public bool WasConceptSeen(string concept)
    {
        return conceptsSeen.IndexOf(concept) >= 0;
    }

    public bool MarkConceptSeen(string concept)
    {
        // Null or empty concepts and duplicates are not recorded. Returns true only when one is
        // added.
        if (!string.IsNullOrEmpty(concept) && !WasConceptSeen(concept))
        {
            conceptsSeen.Add(concept);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns whether player has unlocked infinity or master worlds, or not.
    /// </summary>
    /// <value><c>true</c> if this instance is tutorial passed; otherwise, <c>false</c>.</value>
    public bool isTutorialPassed {
        get {
            var w = World.FindByGroupID(1);
            var w2 = World.FindByGroupID(4);
            return w.IsUnlocked(this) || w2.IsUnlocked(this);
        }
    }

    /// <summary>
    /// Counts how many puzzles were successfully solved at any point. This is badge requirement.
    /// </summary>
    public int CountSolvedPuzzles()
    {
        int count = 0;
        foreach (var p in progress)
        {
            if (p.Value.wins > 0)
                count++;
        }
        return count;
    }

    /// <summary>
    /// Resets this profile to a new one and all user progress, concepts etc is gone forever. Pass this method
    /// to some button callback and make sure to show a confirmation message (it's hard to undo when only
    /// user knows the stuff done).
    /// </summary>
    public void ResetProgress()
    {
        unlocked = false;
        progress.Clear();
        wprogress.Clear();
        aprogress.Clear();
        conceptsSeen.Clear();
        levelLastPlayed = null;

        if (demoMode) colorset = "normal";
        tickets = NEW_USER_TICKETS;
        wasOwnerAwardGranted = false;
        infinite = new InfiniteGame();

        Save();

        // Runs after the save, so tracking resets even though progress is already written.
        NotificationManager.ResetAllTracking();
    }

    /// <summary>
    /// Deletes all game data associated with this profile and its state until save(). Caller is responsible for switching any active profiles.
    /// </summary>
    public void Delete()
    {
        loaded.Remove(this);
        try {
            string path = pathLocalSaves;
            string fp = path + filenameBase + filenameSuffix;
            if (File.Exists(fp))
                File.Delete(fp);

            fp = path + filenameInfinityState;
            if (File.Exists(fp))
                File.Delete(fp);

        } catch (Exception) { }

        Singleton<CloudSave>.Instance.Delete(id);

        // At least one other profile must remain loaded, or this indexing throws.
        _current = loaded[0];

        // Stores the new current profile's ID in the global prefs.
        ProfileGlobal.instance.Save();
    }


    private void repairProgress()
    {
        List<string> erased = null;

        foreach (var pair in progress) {
            var p = pair.Value;
            var level = LevelAsset.FindByGUID(pair.Key);
            var w = World.FindByLevel(level);
            // Progress is dropped for levels with no world or a locked world, and for null
            // entries.
            if (w == null || !w.IsUnlocked(this) || p == null) {
                if (erased == null)
                    erased = new List<string>(32);
                erased.Add(pair.Key);
            }
        }

        bool updated = false;
        if (erased != null) {
            for (int i = 0, cnt = erased.Count; i < cnt; i++)
                progress.Remove(erased[i]);
            updated = true;
        }

        // Local save only, so the cloud timestamp comparison is unchanged.
        if (updated)
            Save(false);
    }

    /// <summary>
    /// Gets whether this is a demo profile.
    /// </summary>
    /// <value><c>true</c> if demo mode; otherwise, <c>false</c>.</value>
    public bool demoMode
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Whether all levels and worlds are unlocked. False by default.
    /// </summary>
    /// <value><c>true</c> if this instance is unlocked; otherwise, <c>false</c>.</value>
    public bool isUnlocked
    {
        get
        {
            return unlocked;
        }
    }

    /// <summary>
    /// Set whether all levels and worlds are unlocked, and changes the mode.
    /// </summary>
    /// <param name="unlock">If set to <c>true</c> unlock.</param>
    public void SetUnlockMode(bool unlock)
    {
        unlocked = unlock;
        Save();
        if (this == current && UIScreenMetaverse.instance)
            UIScreenMetaverse.instance.RebuildAll(MapPart.All);
    }

    /// <summary>
    /// Toggles the unlock mode.
    /// </summary>
    public void ToggleUnlockMode()
    {
        unlocked = !unlocked;
        Save();
        if (this == current && UIScreenMetaverse.instance)
            UIScreenMetaverse.instance.RebuildAll(MapPart.All);
    }

    public bool canPlayInfinity
    {
        get
        {
            // first puzzle in Juniors
            const string guidL1_1 = "fd02d3ad977c74fd5a432e1600284880";
            LevelProgress lp = null;
            progress.TryGetValue(guidL1_1, out lp);
            return lp != null && lp.hasBeenPassed;
        }
    }

    /// <summary>
    /// Gets the index of the name for this profile by looking at the key used in localized strings.
    /// </summary>
    /// <returns>The name index from term.</returns>
    /// <param name="key">Key.</param>
    public static int GetNameIndexFromTerm(string key)
    {
        int index = 0;
        int.TryParse(key.Substring(NAME_GROUP.Length + 1), out index);
        // "Profiles/Names/3" gives 3. Unparsable text gives 0, and a key no longer than the prefix
        // throws.
        return index;
    }

    /// <summary>
    /// Gets the next suggested sorting tag based on what exists already.
    /// </summary>
    /// <value>The index of the next sorting.</value>
    protected static int nextSortingIndex
    {
        get {
            int count = Profile.countProfiles;
            if (count <= 0)
                return 0;

            var p = Profile.GetByIndex(count - 1);
            // The next tag is one past the last loaded profile's first character: an ID starting
            // with 'C' gives 3, tag 'D'. A first character that is not a tag gives 0.
            return (p && !string.IsNullOrEmpty(p.id)) ? (sortingTags.IndexOf(p.id[0]) + 1) : 0;
        }
    }

    /// <summary>
    /// A unique ID for profiles based on GUID and an optional tag to make the first few chars informative and sortable. This,
    /// because we want to switch to using named files (or cloud storage for web) using the UID.
    /// </summary>
    protected static string GenerateUID(int sortingIndex)
    {
        // Indexes past the end all give 'z'.
        sortingIndex = Mathf.Clamp(sortingIndex, 0, sortingTags.Length - 1);
        // UID = tag + ticks (8 bytes, 11 chars) + frame count (6 chars) + random value (6 chars),
        // 24 characters in all.
        return sortingTags[sortingIndex] + LongToBase64(DateTime.UtcNow.Ticks) + IntToBase64(Time.frameCount) + IntToBase64(UnityEngine.Random.Range(0, int.MaxValue / 2));
    }

    private const string sortingTags = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

    private static string IntToBase64(int value)
    {
        var bytes = BitConverter.GetBytes(value);
        // URL-style base64 with no padding keeps the text usable in file names.
        return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd(new char[] { '=' });
    }

    private static string LongToBase64(long value)
    {
        var bytes = BitConverter.GetBytes(value);
        return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd(new char[] { '=' });
    }
    #region [ Serialization ]


    protected static Profile Load(string id)
    {
        try
        {
            var path = Application.persistentDataPath + Path.DirectorySeparatorChar + filenameBase + '_' + id;
            if (File.Exists(path))
            {
                byte[] data = File.ReadAllBytes(path);
                if (data != null)
                {
                    Profile dat = new Profile(id);
                    if (dat.Deserialize(data))
                        return dat;
                }
            }
        }
        catch (Exception)
        {
        }

        return null;
    }

    protected bool Deserialize(byte[] data)
    {
        bool success = false;
        try {
            using (var stream = new MemoryStream(data)) {
                // Values are read in the exact order Save writes them. Each field added later is
                // read only from the version that introduced it, so new fields must go at the end
                // of both methods.
                int version = (int)formatter.Deserialize(stream);

                // Files older than version 10 leave timeSaved at 0, and the next Save stamps the
                // current time.
                if (version >= 10)
                    timeSaved = (long)formatter.Deserialize(stream);

                DeserializeTo<string, LevelProgress>(formatter, stream, progress);
                if (version >= 3)
                    DeserializeTo<int, World.Progress>(formatter, stream, wprogress);
                if (version >= 9)
                    DeserializeTo<string, Achievement.Progress>(formatter, stream, aprogress);
                if (version >= 5) {
                    string[] concepts = (string[])formatter.Deserialize(stream);
                    foreach (var a in concepts)
                        conceptsSeen.Add(a);
                }
                // Versions 1 to 5 stored the unlock flag here as a plain bool. From version 6 it
                // is read further down as ObscuredBool.
                if (version >= 1 && version < 6)
                    unlocked = (bool)formatter.Deserialize(stream);
                // Version 3 files carry one extra value here that is read and discarded to keep
                // the stream aligned.
                if (version == 3) // this was a bad mistake, but may exist in some old files
                    formatter.Deserialize(stream);
                if (version >= 4) {
                    string guid = (string)formatter.Deserialize(stream);
                    levelLastPlayed = LevelAsset.FindByGUID(guid);
                }

                if (version >= 6)
                {
                    unlocked = (ObscuredBool)formatter.Deserialize(stream);
                    volumeMusic = (float)formatter.Deserialize(stream);
                    volumeSounds = (float)formatter.Deserialize(stream);
                    // Version 6 files hold one value here that is skipped.
                    if (version == 6)
                        formatter.Deserialize(stream); // in new version, levelLastPlayed would be here
                    colorset = (string)formatter.Deserialize(stream);
                    tickets = (ObscuredInt)formatter.Deserialize(stream);
                    infinite = (InfiniteGame)formatter.Deserialize(stream);
                }

                if (version >= 8)
                    indexName = (int)formatter.Deserialize(stream);

                // This compares with FILE_VERSION, not with the version that added the field.
                // Raising FILE_VERSION would stop this value being read from version 11 files.
                if (version >= FILE_VERSION)
                    wasOwnerAwardGranted = (ObscuredBool)formatter.Deserialize(stream);

                success = true;
            }
        }
        catch (Exception) {}

        // repair and recalculate things after load
        if (success)
            repairProgress();

        return success;
    }

    /// <summary>
    /// Save this profile locally, and optionally, upload to the cloud.
    /// </summary>
    /// <param name="syncToCloud">When set to <c>false</c> will only save locally.</param>
    public bool Save(bool syncToCloud = true)
    {
        bool success = false;

        try {

            // Local-only saves keep the previous timestamp, so they don't make the profile look
            // newer than its cloud copy. A profile that was never stamped gets the current time.
            long time = syncToCloud || timeSaved == 0 ? DateTime.UtcNow.Ticks : this.timeSaved;

            using (var stream = new MemoryStream(256)) {
                // The write order must match Deserialize field for field.
                formatter.Serialize(stream, FILE_VERSION);

                formatter.Serialize(stream, time);

                // Json lets us disconnect from actual serialized formats; otherwise, too much trouble conforming
                // every new version.
                formatter.Serialize(stream, ProgressToJson<string, LevelProgress>(progress));
                formatter.Serialize(stream, ProgressToJson<int, World.Progress>(wprogress));
                formatter.Serialize(stream, ProgressToJson<string, Achievement.Progress>(aprogress));
                formatter.Serialize(stream, conceptsSeen.ToArray());
                string guid = levelLastPlayed ? levelLastPlayed.guid : string.Empty;
                formatter.Serialize(stream, guid);
                formatter.Serialize(stream, unlocked);
                formatter.Serialize(stream, volumeMusic);
                formatter.Serialize(stream, volumeSounds);

                formatter.Serialize(stream, colorset);
                var od = ScriptableObjectResource<IAP_Product>.GetById("full_game");
                if (colorset == "night" && od != null && !od.isOwned)
                    colorset = "normal";

                // Negative ticket counts are stored as 0.
                if ((int)tickets < 0) tickets = 0;
                formatter.Serialize(stream, tickets);

                formatter.Serialize(stream, infinite);

                formatter.Serialize(stream, indexName);
                formatter.Serialize(stream, wasOwnerAwardGranted);

                success = FileUtility.SafeWriteMemoryStream(pathLocalSaves + filenameBase + filenameSuffix, stream);

                this.timeSaved = time;
                if (syncToCloud && Singleton<CloudSave>.Instance && Singleton<CloudSave>.Instance.isReady)
                    Singleton<CloudSave>.Instance.Save(id, stream.ToArray(), time);
            }
        }
        catch (Exception) {  }
        return success;
    }

    static Dictionary<T, string> ProgressToJson<T, U>(Dictionary<T, U> db)
    {
        var strings = new Dictionary<T, string>();
        foreach (var item in db)
            strings[item.Key] = JsonUtility.ToJson(item.Value);

        return strings;
    }

    private static void DeserializeTo<T, U>(BinaryFormatter formatter, MemoryStream stream, Dictionary<T, U> db)
    {
        Dictionary<T, string> strings = (Dictionary<T, string>)formatter.Deserialize(stream);
        foreach (var item in strings)
            db[item.Key] = JsonUtility.FromJson<U>(item.Value);
    }

    public bool isSavedToCloud
    {
        get {
            CloudSave.MetaData meta = Singleton<CloudSave>.Instance.GetMetaData(id);
            // In sync when the cloud time is at least the local save time.
            return meta != null && meta.time >= this.timeSaved;
        }
    }

    private static bool OnCloud_ShouldLoad(CloudSave.MetaData remote)
    {
        Profile local = FindByID(remote.key);
        // This code is handling current profile and pre-launched profile at once
        return local == null || local.timeSaved < remote.time;
    }


    private static void OnCloud_LoadProfile(CloudSave.MetaData remote, byte[] data)
    {
        if (data == null)
            return;

        Profile pnew = new Profile(remote.key);
        if (!pnew.Deserialize(data))
            return;

        pnew.infinite.UseReferenceTime();
        pnew.infinite.Validate();

        // The data's own timestamp must equal the metadata time, or the download is dropped.
        if (pnew.timeSaved != remote.time)
        {
            Debug.LogWarningFormat("Cloud save {0} rejected: meta time {1} doesn't match profile {2}", remote.key, CloudSave.TimeString(remote.time), CloudSave.TimeString(pnew.timeSaved));
            return;
        }

        Debug.LogFormat("Profile {0} loaded with timeSaved {1}", pnew.id, CloudSave.TimeString(pnew.timeSaved));

        var pold = FindByID(remote.key);
        // Replacing in place keeps the list order. A new profile is inserted by ID, matching the
        // file-name sort used at startup.
        if (pold)
            loaded[loaded.IndexOf(pold)] = pnew;
        else {
            loaded.Add(pnew);
            loaded.Sort(new OrderByID());
        }

        // Local-only save: the copy is not uploaded again, and the cloud time is kept because
        // timeSaved is non-zero.
        pnew.Save(false);

        // For the current profile, the swap waits until the running game ends. Re-selecting then
        // points current at the new object.
        if (pnew.id == _current.id)
            LevelManager.EndGame(() => {
                SelectByID(pnew.id);
                if (onCloudChange != null)
                    onCloudChange.Invoke(pnew);
            });
        else if (onCloudChange != null)
            onCloudChange.Invoke(pnew);
    }

    class OrderByID : IComparer<Profile>
    {
        public int Compare(Profile a, Profile b)
        {
            return string.Compare(a.id, b.id);
        }
    }

    /// <summary>
    /// Lets the formatter read only the types that <see cref="Save"/> writes, so a profile's bytes from a file or the
    /// cloud can't make it create any other type.
    /// </summary>
    class SavedTypesBinder : SerializationBinder
    {
        // Each dictionary holds the comparer of its keys, which the runtime writes under this type.
        static readonly Type comparer = typeof(EqualityComparer<>).Assembly.GetType("System.Collections.Generic.GenericEqualityComparer`1");

        static readonly Type[] savedTypes = {
            typeof(int), typeof(long), typeof(float), typeof(bool), typeof(Dictionary<string, string>), typeof(Dictionary<int, string>),
            comparer.MakeGenericType(typeof(string)), comparer.MakeGenericType(typeof(int)), typeof(KeyValuePair<string, string>), typeof(KeyValuePair<int, string>),
            typeof(ObscuredBool), typeof(ObscuredInt), typeof(ObscuredLong), typeof(InfiniteGame),
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Any type not written by Save throws, so Deserialize fails and returns false.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (Array.IndexOf(savedTypes, type) < 0)
                throw new SerializationException("A profile doesn't save type " + typeName);
            return type;
        }
    }
    #endregion
}
