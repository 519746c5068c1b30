using System;
using System.Collections;
using System.Text;
using UnityEngine;
using ArrayExtensions;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

/// <summary>
/// Allows loading games in the cloud via Google Play Games.
/// </summary>
public class CloudSave : Singleton<CloudSave> {
    enum State {
        Unknown = 0, Awake = 1, Initialized = 2, Unsupported = 3,
    }

    const float intervalForUpdateCheck = 10f;
    const int FORMAT_VERSION = 1;
    const string CATALOG_KEY = "CATALOG";
    const string META_EXT = ".meta";

    State state;
    Catalog catalogCached;
    OnShouldLoad onShouldLoad;
    OnGameLoaded onGameLoaded;

    bool pendingCatalog = false;
    int countPending;

    public bool isReady { get { return state == State.Initialized; } }

    /// <summary>
    /// MUST BE CALLED AT STARTUP
    /// </summary>
    public void Initialize( OnShouldLoad onConfirm, OnGameLoaded onLoaded ){
        if( state != State.Unknown )
            return;

        state = State.Awake;
        onShouldLoad = onConfirm;
        onGameLoaded = onLoaded;
        catalogCached = new Catalog();

#if UNITY_ANDROID && !UNITY_EDITOR
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .EnableSavedGames()
            .Build();

        PlayGamesPlatform.InitializeInstance( config );
        PlayGamesPlatform.DebugLogEnabled = false;
        PlayGamesPlatform.Activate();

        // try to connect
        PlayGamesPlatform.Instance.Authenticate((bool success) => {
            if(success) {
                PlayGamesPlatform.Instance.SetGravityForPopups( Gravity.BOTTOM );

                // When ready to load, grab everything
                LoadCatalog(OnPlatformReady);
            }
        });
#endif
    }

    void OnPlatformReady(){
        state = State.Initialized;

        if( Profile.current && !Profile.current.isSavedToCloud )
            Profile.current.Save( true );

        StartCoroutine( WatchdogTimerSync() );
    }

    public MetaData GetMetaData( string key ){
        return catalogCached == null? null : catalogCached.FindEntry( key );
    }

    public static string TimeString( long ticks ){
        return new DateTime( ticks, DateTimeKind.Utc ).ToLocalTime().ToString();
    }

    void LoadCatalog( Action onLoaded = null ){
        if( pendingCatalog )
            return;
        pendingCatalog = true;

        // load the list of game keys in cloud
        Impl_LoadString(CATALOG_KEY, (list)=>{
            string[] keys = String.IsNullOrEmpty(list)? new string[0] : list.Split(',');
            countPending = keys.Length;

            if( countPending == 0 ){
                pendingCatalog = false;
                if( onLoaded != null )
                    onLoaded();
                return;
            }

            // populate new cached items
            Catalog newCache = new Catalog(keys);
            for( int i = 0, c = newCache.Count; i < c; ++i )
            {
                MetaData meta = newCache[i];

                // load the metadata for each
                Impl_LoadString( meta.key + META_EXT, (csv) => {
                    if( csv != null ) {
                        var values = csv.Split(',');
                        if( values != null && values.Length == 2 ) {
                            
                            int.TryParse( values[0], out meta.ver );
                            long.TryParse( values[1], out meta.time );

                            // if allowed, load the file
                            if( onShouldLoad(meta) )
                                Load( meta, onGameLoaded );
                        }
                    }

                    if( --countPending == 0 ) {
                        catalogCached = newCache;
                        pendingCatalog = false;
                        if( onLoaded != null )
                            onLoaded();
                    }
                });
            }
        });
    }

    void SaveCatalog(){
        if( catalogCached == null )
            return;

        StringBuilder sb = new StringBuilder( 256 );
        for( int i = 0, c = catalogCached.Count; i < c; ++i ) {
            sb.Append( catalogCached[i].key );
            if( i < c - 1 )
                sb.Append(',');
        }

        Impl_SaveString(CATALOG_KEY, sb.ToString() );
    }

    void SaveMetaData( string key, long timeStamp, int version ){
        if( catalogCached == null )
            return;

        StringBuilder sb = new StringBuilder( 256 );
        sb.Append(version).Append(',').Append(timeStamp);

        // save first
        Impl_SaveString(key + META_EXT, sb.ToString(), (success) => {
            // add to the catalog
            Catalog cat = catalogCached;
            if( success ) {
                MetaData meta = cat.FindEntry(key);
                if( meta == null ) {
                    meta = cat.NewEntry(key);
                    SaveCatalog();
                }

                meta.time = timeStamp;
                meta.ver = version;
            }
            else {
                cat.RemoveEntry(key);
                SaveCatalog();
            }
        });
    }

    IEnumerator WatchdogTimerSync() {
        while( true ) {
            // done after a delay
            yield return new WaitForSecondsRealtime( intervalForUpdateCheck );
            LoadCatalog();
        }
    }

    /// <summary>
    /// Delete a saved game on cloud.
    /// </summary>
    public bool Delete( string key ){
        if( state != State.Initialized || catalogCached == null )
            return false;

        if( catalogCached.RemoveEntry(key) )
            SaveCatalog();

        Impl_Delete( key + META_EXT );
        Impl_Delete( key );
        return true;
    }

    /// <summary>
    /// Saves a buffer to the cloud.
    /// </summary>
    public bool Save( string key, byte[] data, long timeStamp ){
        if( state != State.Initialized )
            return false;

        byte[] buffer = lzip.compressBuffer(data, 7);
        if( buffer == null )
            return false;

        // save the meta first
        SaveMetaData(key, timeStamp, FORMAT_VERSION);

        Impl_SaveBytes(key, buffer);

        return true;
    }

    /// <summary>
    /// Loads a buffer from the cloud.
    /// </summary>
    void Load( MetaData meta, OnGameLoaded onLoaded ){
        Impl_LoadBytes( meta.key, (compressed) => {
            if( compressed != null ) {
                try {
                    onLoaded(meta, lzip.decompressBuffer(compressed));
                    return;
                }
                catch( Exception ex ){ Debug.LogException( ex ); }
            }

            // fail
            onLoaded( meta, null );
        });
    }

    void Impl_LoadString( string key, Action<string> onComplete ){
        try {
            GooglePlay_LoadGame( key, (bytes) => {
                onComplete( bytes == null? null : Encoding.UTF8.GetString( bytes ) );
            });
        } catch( Exception ex ){ 
            Debug.LogException( ex );
            onComplete( null );
        }
    }

    void Impl_LoadBytes( string key, Action<byte[]> onComplete ){
        try {
            GooglePlay_LoadGame( key, onComplete );
        } catch( Exception ex ){ 
            Debug.LogException( ex );
        }
    }

    void Impl_SaveString( string key, string text, Action<bool> onComplete = null ){
        try {
            GooglePlay_SaveGame( key, Encoding.UTF8.GetBytes(text), onComplete );
        } catch( Exception ex ){ 
            Debug.LogException( ex );
        }
    }

    void Impl_SaveBytes( string key, byte[] data, Action<bool> onComplete = null ){
        try {
            GooglePlay_SaveGame( key, data, onComplete );
        } catch( Exception ex ){ 
            Debug.LogException( ex );
        }
    }

    void Impl_Delete( string key ) {
        try {
            GooglePlay_Delete(key);
        } catch( Exception ex ){
            Debug.LogException( ex );
        }
    }

    void GooglePlay_LoadGame( string name, Action<byte[]> onLoaded ) {
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
            name,
            // uses cloud saved data whenevr available
            DataSource.ReadNetworkOnly,
            ConflictResolutionStrategy.UseMostRecentlySaved,
            (status, metadata) => {
                if( status == SavedGameRequestStatus.Success && metadata.IsOpen ) {
                    PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(
                        metadata,
                        (status2, data) => {
                            if( status2 == SavedGameRequestStatus.Success ) {
                                onLoaded(data);
                            }
                            else onLoaded(null);
                    });
                }
                else onLoaded(null);
            }
        );
    }

    void GooglePlay_SaveGame( string name, byte[] data, Action<bool> onSaved = null ) {
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
            name,
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseMostRecentlySaved,
            (status, metadata) => {
                if( status == SavedGameRequestStatus.Success && metadata.IsOpen ) {
                    // start configure a metadata update
                    SavedGameMetadataUpdate update;
                    var build = new SavedGameMetadataUpdate.Builder();
                    update = build.Build();

                    // Save the update
                    PlayGamesPlatform.Instance.SavedGame.CommitUpdate(metadata, update, data,
                        (s, md) => {
                            if( onSaved != null )
                                onSaved( s == SavedGameRequestStatus.Success );
                        }
                    );
                }
                else if( onSaved != null ){
                    onSaved(false);
                }
            }
        );
    }

    void GooglePlay_Delete( string name, Action<bool> onDeleted = null ) {
        PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(
            name,
            DataSource.ReadCacheOrNetwork,
            ConflictResolutionStrategy.UseMostRecentlySaved,
            (status, metadata) => {
                if( status == SavedGameRequestStatus.Success && metadata.IsOpen ) {
                    PlayGamesPlatform.Instance.SavedGame.Delete(metadata);
                    if( onDeleted != null )
                        onDeleted(true);
                }
                else if( onDeleted != null )
                    onDeleted(false);
            }
        );
    }

    public class MetaData {
        public string key;
        public long time;
        public int ver;
        public MetaData( string key ){
            this.key = key;
        }
    }

    public class Catalog {
        public MetaData[] entries;

        public Catalog( string[] keys ){
            entries = new MetaData[ keys.Length ];
            for( int i = 0; i < keys.Length; ++i )
                entries[i] = new MetaData( keys[i] );
        }

        public Catalog(){
            entries = new MetaData[0];
        }

        public int Count {
            get { return entries.Length; }
        }

        public MetaData this[int index] {
            get { return entries[index]; }
        }

        public MetaData FindEntry( string key ){
            if( entries != null )
                for( int i = 0; i < entries.Length; ++i )
                    if( entries[i].key == key )
                        return entries[i];
            return null;
        }

        public MetaData NewEntry( string key ){
            MetaData entry = new MetaData( key );
            Array.Resize( ref entries, entries == null? 1 : entries.Length + 1 );
            entries[ entries.Length - 1 ]  = entry;
            return entry;
        }

        public bool RemoveEntry( string key ){
            for (int i = 0, c = entries.Length; i < c; ++i ) {
                if( entries[i].key == key ) {
                    entries.Swap(i, c - 1);
                    Array.Resize( ref entries, c - 1 );
                    return true;
                }
            }
            return false;
        }
    }

    public delegate void OnGameLoaded( MetaData entry, byte[] data );
    public delegate bool OnShouldLoad( MetaData entry );
}
