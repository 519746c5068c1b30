/*
 * Keeps one LevelManager that loads the game scene additively over the menu scene, unloads it
 * again, and tracks the current level and its world. startGame records the level and world and
 * sets the loading flags; the asynchronous path then runs waitForGameLoad, which waits for the
 * scene, a minimum time and audio before hiding the menu. EndGame unloads the scene, restores the
 * menu camera and either runs a continuation or reactivates the menu. Static accessors go through
 * instance and return defaults when no manager exists.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.SceneManagement;

[DisallowMultipleComponent]
public class LevelManager : MonoBehaviour, ISerializationCallbackReceiver {
    public static LevelManager instance;

    public enum Result {
		Uninitialized,
		Finished,		// reached final level
		OK
	}

    public GameObject menuRoot;
    public GameObject support;
    public GameObject animLoading;
    [NonSerialized]
    [HideInInspector]
    public bool returningFromGame;

    public string gameSceneName = "Game";
    public float delayBeforeShowLoader = .5f;
    public float minimumLoadTime = 1f;

    [SerializeField,HideInInspector]
    private World _world;

    [SerializeField,HideInInspector]
    private LevelAsset _level;

    /// <summary>
    /// isGameLoading is true while a load runs and isGameLoaded is true after it finishes; both are
    /// false when idle.
    /// </summary>
    [SerializeField,HideInInspector]
    private bool isGameLoaded = false;

    [SerializeField,HideInInspector]
    private bool isGameLoading = false;

    public static LevelAsset level {
        get {
            return instance == null ? null : instance._level;
        }
        set {
            if (instance != null) {
                instance._level = value;
            }
        }
    }

    public static World world {
        get {
            return instance == null ? null : instance._world;
        }
    }

    /// <summary>
    /// Index of the current level in the current world, or 0 when there is no world.
    /// </summary>
    public static int currentIndex {
        get {
            return world != null?
                    world.GetIndex(level) : 0;
        }
    }

    /// <summary>
    /// Reports true when there is no manager, so a game scene running on its own counts as loaded.
    /// </summary>
    public static bool hasGameLoaded {
        get { return instance != null ? instance.isGameLoaded : true; }
    }

    public static void StartGame(LevelAsset level, bool asynchronous=true) {
        if (instance == null) return;
        instance.startGame(level, asynchronous);
    }

    private void startGame(LevelAsset level, bool asynchronous = true) {
        // Requests made while a game is loading or loaded are ignored; EndGame must finish first.
        if (isGameLoading || isGameLoaded) {
            return;
        }
        this._level = level;
        // Test levels are matched to a world by guid, other levels by reference.
        _world = level.isTestLevel ? World.FindByLevelGUID(level.guid) : World.FindByLevel(level);
        isGameLoading = true;
        if (asynchronous) {
            AsyncOperation async =
                    SceneManager.LoadSceneAsync(this.gameSceneName, LoadSceneMode.Additive);
            StartCoroutine(waitForGameLoad(async));
        } else {
            SceneManager.LoadScene(this.gameSceneName, LoadSceneMode.Additive);
            GC.Collect();
            isGameLoaded = true;
            isGameLoading = false;
        }
    }

    /// <summary>
    /// Shows the loading animation only if loading takes longer than delayBeforeShowLoader and
    /// stops quietly if loading finishes first. It uses real time, so it is not affected by
    /// timeScale.
    /// </summary>
    private IEnumerator waitToShowLoadingAnimation() {
        float timeStart = Time.realtimeSinceStartup;
        while (!isGameLoaded) {
            float secTaken = Time.realtimeSinceStartup - timeStart;
            if (this.animLoading && secTaken >= this.delayBeforeShowLoader) {
                this.animLoading.SetActive(true);
                yield break;
            }
            yield return null;
        }
        yield break;
    }

    private IEnumerator waitForGameLoad(AsyncOperation async) {
        StartCoroutine(waitToShowLoadingAnimation());
        float timeStart = Time.realtimeSinceStartup;
        // wait until the operation actually starts
        yield return async;
        // calculate if we need to wait more based on minimum load time
        while (Time.realtimeSinceStartup - timeStart < this.minimumLoadTime) {
            yield return null;
        }
        yield return new WaitForAudioToLoad();

        if (this.animLoading) {
            this.animLoading.SetActive(false);
        }
        menuRoot.SetActive(false);
        GC.Collect();
        isGameLoaded = true;
        isGameLoading = false;
    }

    public static void EndGame() {
        EndGame(null);
    }
    /// <summary>
    /// With no manager or no loaded game, onComplete runs at once and null is returned; otherwise
    /// the returned coroutine can be yielded on until the unload finishes.
    /// </summary>
    public static Coroutine EndGame(System.Action onComplete) {
        if (instance == null || !instance.isGameLoaded) {
            // call continuation, if it exists
            if (onComplete != null) {
                onComplete();
            }
            return null;
        }
        return instance.StartCoroutine(instance.waitForSceneUnload(instance.gameSceneName, onComplete));
	}

	private IEnumerator waitForSceneUnload(string sceneName, System.Action onComplete) {
        AsyncOperation waitOnOperation = null;
        // Unloads only if the scene is actually present; either way the state below is reset.
        if (EngineUtils.IsSceneLoaded(instance.gameSceneName)) {
            waitOnOperation = SceneManager.UnloadSceneAsync(sceneName);
        }
        if (waitOnOperation != null) {
            yield return waitOnOperation;
        }
        
        // reset state
        isGameLoaded = false;
        _level = null;
        // Resets timeScale in case the game left it changed.
        Time.timeScale = 1;

        // handle switching to other camera
    	support.GetComponentInChildren<Camera>().tag = "MainCamera";

        support.SetActive(true);
        if (onComplete != null) {
            onComplete();
        } else {
            // returningFromGame is true only while menuRoot activates, so components enabled by
            // that activation can see it.
            returningFromGame = true;
            menuRoot.SetActive(true);
            returningFromGame = false;
        }
    }

    /// <summary>
    /// Past the last level it stays on the last level and returns Finished. Example: 5 levels at
    /// index 4 stay at 4.
    /// </summary>
    public static Result AdvanceToNextLevel() {
		// Returns Uninitialized when no game is loaded, and OK without changing the level when
		// there is no world or the world is empty.
		if (instance == null || !instance.isGameLoaded) {
            return Result.Uninitialized;
        }
        var w = instance._world;
        if (w == null || w.levels.Length == 0) {
            return Result.OK;
        }
        int idx = currentIndex + 1;
        if (idx >= w.levels.Length) {
            return Result.Finished;
        }
        instance._level = w.levels[idx];
		return Result.OK;
	}

    public void QuitApplication() {
        Application.Quit();
    }

    private void Awake() {
        var audioManager = GameObject.FindObjectOfType<AudioManager>();
        if (audioManager) {
            audioManager.captureDefaults();
        }
        ProfileGlobal.CreateInstance();
    }

    public void OnEnable() {
    }

    public void OnBeforeSerialize() {
        // nothing now
    }
    public void OnAfterDeserialize() {
        // Points the static reference at this component as soon as its data is loaded, before
        // Start runs.
        instance = this;
    }

    private void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }

    private void Start() {
        // Calling EndGame here ends any game still running when the menu starts.
        instance = this;
        // if a game is running, this should end the game
        LevelManager.EndGame();
    }
}
