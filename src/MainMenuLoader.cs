/*
 * Runs the menu's startup sequence. Awake counts app launches in a small file under
 * persistentDataPath, and that count picks the welcome or loading text. OnEnable starts a
 * coroutine that waits for the splash screen, or at most maxTimeForSplash seconds, before enabling
 * the animator. BeginSceneLoad must run before WaitForSceneLoad, which otherwise returns at once;
 * it starts one coroutine per scene, and the shared numPendingScenes counter lets only the last
 * one to finish set boolToSetOnLoad. The public static flags wasActive and fadeOutHasStarted can
 * be read without a reference to this component.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.Serialization;
using System.IO;
using System;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

/// <summary>
/// Loads the menu: shows welcome or loading text, waits for the splash screen, loads scenes
/// additively, then signals the animator.
/// </summary>
public class MainMenuLoader : MonoBehaviour
{
#pragma warning disable 0649
    /// <summary>
    /// Switched off while scenes load and activate, and back on by enablePlayerInput; a null
    /// reference skips both.
    /// </summary>
    public EventSystem eventSystem;

    [Tooltip("Only applies to Standalone builds and not in the Unity Editor")]
    public bool hideMouseCursor;

    [Header("Animator")]
    public UnityEngine.Animator animatorToSignal;
    /// <summary>
    /// Set to true on animatorToSignal once every scene from WaitForSceneLoad has activated.
    /// </summary>
    public string boolToSetOnLoad;

    [Header("Loading Text")]
    [FormerlySerializedAs("randomLoadingMessage")]
    public string[] loadingMessages = new string[] {"Loading"};
    public string[] welcomeMessages = new string[] {"Welcome", "Welcome Back"};

    public TextMeshProUGUI textLoading;

    [Header("Title")]
    public TextMeshProUGUI textTitle;
    public RectTransform trademark;
    public Vector2 offsetTrademark;

    [Header("Starfield")]
    public ParticleStarfield starfield;
    public Canvas canvasForStarfieldScale;
#pragma warning restore 0649

    public string introScene = "Intro";
    public string[] scenesToLoad = new string[0];
    /// <summary>
    /// Measured in unscaled seconds after a 0.1 second delay.
    /// </summary>
    public float maxTimeForSplash = 10f;

    public string tagSpecialBuild = string.Empty;

    /// <summary>
    /// Holds the launch count read from the tracking file; it is static, but Awake resets it to 0
    /// before reading.
    /// </summary>
    static public int indexLoadingMessage = 0;

    [Tooltip("On skip of the exit animation, jump to this normalized time where fading begins")]
    public float normalizedBeginFade = 0.75f;

    public string trackingFile = "UPup13375p3y3";

    /// <summary>
    /// Stays null until BeginSceneLoad runs; WaitForSceneLoad does nothing while it is null.
    /// </summary>
    private AsyncOperation[] loading = null;
    /// <summary>
    /// WaitForSceneLoad sets this to the scene count, and each activation coroutine lowers it by
    /// one.
    /// </summary>
    private int numPendingScenes = 0;
    public static bool wasActive = false;
    /// <summary>
    /// Set by enablePlayerInput and never cleared in this class.
    /// </summary>
    public static bool fadeOutHasStarted = false;

    public void Awake()
    {
        wasActive = true;
        ProfileGlobal.CreateInstance();
        Singleton<AdManager>.Create();

        // Kept off until waitForEndSplashScreen turns it back on, so the animator's states don't
        // advance during the splash.
        animatorToSignal.enabled = false;
        if(starfield)
            starfield.gameObject.SetActive(false);

        // This is used for welcome messages to felicitate how often they come back to the app
        byte[] buffer = new byte[sizeof(int)];
        // Reset first, so a missing or unreadable file leaves the count at 0 and the first welcome
        // message.
        indexLoadingMessage = 0;
        try
        {
            string path = Application.persistentDataPath + "/" + trackingFile;
            if(File.Exists(path))
            {
                using(FileStream fs = File.Open(path, FileMode.Open))
                {
                    // A file shorter than four bytes leaves the rest of the buffer zero.
                    // BitConverter uses the device's byte order both here and when writing.
                    fs.Read(buffer, 0, sizeof(int));
                    indexLoadingMessage = BitConverter.ToInt32(buffer, 0);
                }
            }

            // Writes the count plus one on every start; any file error leaves the index at 0.
            using(FileStream fs = File.Open(path, FileMode.Create))
            {
                fs.Write(BitConverter.GetBytes(indexLoadingMessage + 1), 0, sizeof(int));
            }
        }
        catch (System.Exception)
        {

        }
    }

    public void OnEnable()
    {
        displayLoadingMessage();

        StartCoroutine(waitForEndSplashScreen());
    }

    public void Start()
    {
        // The tag event is sent only when tagSpecialBuild is set.
        if(!string.IsNullOrEmpty(tagSpecialBuild))
        {
            Analytics.CustomEvent("app.tag", new System.Collections.Generic.Dictionary<string, object> {
                { "tag", tagSpecialBuild },
                { "ver", FormatBuildVersion.cached },
                { "device", SystemInfo.deviceModel }
            });
        }
        if(hideMouseCursor)
            Cursor.visible = false;

        if(starfield)
        {
            // The starfield asks this method for its scale instead of working one out itself.
            starfield.callbackCustomScreenScale = CalculateScreenScaleFactor;
            starfield.gameObject.SetActive(true);
        }
    }

    private float CalculateScreenScaleFactor()
    {
        if(canvasForStarfieldScale)
        {
            // Scale is taken relative to a fixed canvas scale, so a canvas at that scale gives 1.
            return canvasForStarfieldScale.transform.localScale.x / 0.0053033f;
        }
        return 1f;
    }

    public void ShowTrademark()
    {
        int sizeTitleLines = textTitle.textInfo.lineCount;
        // Places the trademark at the bottom-right of the title's last line; needs the text to be
        // laid out already.
        var lastLine = textTitle.textInfo.lineInfo[sizeTitleLines - 1];
        var lineExtents = lastLine.lineExtents;
        Vector2 bottomRight = new Vector2(lineExtents.max.x, lineExtents.min.y);
        // offsetTrademark is added in the title's local space, so TransformPoint scales and
        // rotates it with the text.
        var fp = textTitle.transform.TransformPoint(bottomRight + offsetTrademark);
        trademark.position = fp;
        trademark.gameObject.SetActive(true);
    }

    public void HideTrademark()
    {
        trademark.gameObject.SetActive(false);
    }

    System.Collections.IEnumerator waitForEndSplashScreen()
    {
        yield return new WaitForSeconds(0.1f);
        float timeStart = Time.unscaledTime;

        // Unscaled time keeps the timeout working even if Time.timeScale is zero; the loop ends
        // when the splash finishes or the limit passes, whichever comes first.
        while(!SplashScreen.isFinished && (Time.unscaledTime - timeStart) < maxTimeForSplash)
            yield return null;

        displayLoadingMessage();

        animatorToSignal.enabled = true;
    }
 
    private void displayLoadingMessage()
    {
        if(textLoading)
        {
            // A launch count of 0 shows welcomeMessages[0] and a count of 1 shows the second.
            if(indexLoadingMessage < welcomeMessages.Length)
            {
                textLoading.text = welcomeMessages[indexLoadingMessage];
            }
            else
            {
                // e.g. 2 welcome messages and 3 loading ones: launch 5 shows loadingMessages[0].
                int index = (indexLoadingMessage - welcomeMessages.Length) % loadingMessages.Length;
                textLoading.text = loadingMessages[index];
            }
        }        
    }

    public void BeginSceneLoad()
    {
        // Every scene starts loading at once, each held before activation.
        loading = new AsyncOperation[scenesToLoad.Length];
        for(int i = 0; i < scenesToLoad.Length; ++i)
        {
            loading[i] = SceneManager.LoadSceneAsync(scenesToLoad[i], LoadSceneMode.Additive);
            // Scenes stop at 0.9 progress until activation is allowed in waitForSceneActivation.
            loading[i].allowSceneActivation = false;
        }
    }

    public void WaitForSceneLoad(float minSecToWait)
    {
        if(loading == null)
            return;

        numPendingScenes = loading.Length;
        for(int i = 0; i < loading.Length; ++i)
            StartCoroutine(waitForSceneActivation(loading[i], minSecToWait));
    }

    public void DestroyIntroScene()
    {
        StartCoroutine(unloadIntroScene());
    }

    public void enablePlayerInput()
    {
        if(eventSystem)
            eventSystem.enabled = true;
        fadeOutHasStarted = true;
    }

    public void disablePlayerInput()
    {
        if(eventSystem)
            eventSystem.enabled = false;
    }

    System.Collections.IEnumerator unloadIntroScene()
    {
        // Input is enabled and fadeOutHasStarted is set before the intro scene is unloaded.
        enablePlayerInput();

        yield return new WaitForEndOfFrame();

        yield return SceneManager.UnloadSceneAsync(introScene);
    }

    System.Collections.IEnumerator waitForSceneActivation(AsyncOperation async, float minSecToWait)
    {
        // This uses scaled Time.time, unlike the splash wait, so minSecToWait follows
        // Time.timeScale.
        float timeStart = Time.time;

        // Yields at least once. Progress stops at 0.9 while activation is held, so reaching it
        // means the scene has loaded.
        do
        {
            yield return null;
        } 
        while (async.progress < 0.9f && !async.isDone);

        // Input goes off before activation, so clicks can't reach a half-activated scene.
        disablePlayerInput();

        async.allowSceneActivation = true;

        // Yielding the AsyncOperation resumes only after the scene has fully activated.
        yield return async;

        // Input is switched off again each frame to keep the minimum wait.
        while((Time.time - timeStart) < minSecToWait)
        {
            disablePlayerInput();
            yield return null;
        }

        // Only the last scene to finish signals the animator.
        numPendingScenes--;

        if(animatorToSignal && numPendingScenes == 0)
        {
            animatorToSignal.SetBool(boolToSetOnLoad, true);
            // Waits until enablePlayerInput turns the event system back on, or until a skip input
            // arrives; without an event system the loop is skipped.
            while(eventSystem && !eventSystem.enabled)
            {
                // Allow customer to click past the loading signal to come here
                bool onSubmitOrCancelStart = 
                    Input.GetButtonDown("Submit") || 
                    Input.GetButtonDown("Cancel") ||
                    Input.GetMouseButtonDown(0);
                if(onSubmitOrCancelStart)
                {
                    // Skipping starts the Exit state at normalizedBeginFade, where the fade
                    // begins.
                    animatorToSignal.Play("Exit", 0, normalizedBeginFade);
                    break;
                }
                yield return null;
            }
        }

    }
}
