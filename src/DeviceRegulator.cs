/*
 * Keeps one persistent object that sets the frame-rate target and quality at startup and, on
 * mobile, re-applies the frame-rate target every two seconds. The first instance to wake claims a
 * static flag, survives scene loads and creates the global profile; later instances disable
 * themselves. Start calls realizeQuality, and the polling coroutine picks the low-power rate when
 * the profile's lowPowerMode is set, otherwise the rate matching performance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;
using System.Collections.Generic;

public class DeviceRegulator : MonoBehaviour
{
  public enum Performance {
    Slow,
    Normal,
    Fast,
  }

  public static Performance performance = Performance.Normal;

  private static bool alreadyRunning;

  public static bool isSlowDevice => performance == Performance.Slow;

	public static bool is_MacOS => Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;

    public static bool is_iPhoneX => false;
  
  public static bool shouldGameReducePowerUsage => ProfileGlobal.instance != null && ProfileGlobal.instance.lowPowerMode || isLowPowerMode;

  public int frameRateFast = 60;
  public int frameRateNormal = 60;
  public int frameRateSlow = 30;
  public int frameRateLowPower = 30;

  void Awake()
  {
    // alreadyRunning is static, so a duplicate from a reloaded scene turns off before it can start
    // a second polling coroutine.
    if (alreadyRunning)
    {
      enabled = false;
      return;
    }

    alreadyRunning = true;

    DontDestroyOnLoad(gameObject);

    if ( Application.isMobilePlatform ) {
      StartCoroutine(CheckPowerStatus());
    }
  
    ProfileGlobal.CreateInstance();
  }

  void Start () {
    realizeQuality();
  }

  IEnumerator CheckPowerStatus()
  {
    // Waits one frame so Start has set performance before the first rate is chosen.
    yield return null;

    while ( true )
    {
      if ( shouldGameReducePowerUsage )
      {
        Application.targetFrameRate = frameRateLowPower;
      }else{
        var r = frameRateNormal;

        switch ( performance ) {
            case Performance.Slow: {
                r = frameRateSlow; break;
            }
            case Performance.Normal: {
                r = frameRateNormal; break;
            }
            case Performance.Fast: {
                r = frameRateFast; break;
            }
        }

        Application.targetFrameRate = r;
      }

      // A realtime wait keeps polling even when Time.timeScale is zero.
      yield return new WaitForSecondsRealtime(2f);
    }
  }

  static bool isLowPowerMode {
    get {
      return false;
    }
  }

  void realizeQuality () {
    performance = Performance.Fast;
    if (performance == Performance.Slow)
      QualitySettings.DecreaseLevel(true);

    Texture.SetGlobalAnisotropicFilteringLimits(0, 0);
  }

  /// <summary>
  /// Reads Android's screen-magnification secure setting through JNI; any exception, such as where
  /// the Java bridge or the setting is unavailable, yields false.
  /// </summary>
  public static bool checkForSystemZoomEnabled() {
    try {
    using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
    {
        AndroidJavaObject currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject resolver = currentActivity.Call<AndroidJavaObject>("getContentResolver");

        using (AndroidJavaClass settingsClass = new AndroidJavaClass("android.provider.Settings$Secure"))
        {
            int value = settingsClass.CallStatic<int>("getInt", resolver, "accessibility_display_magnification_enabled");
            return value != 0;
        }
    }
    } catch ( Exception ) {
    }
    return false;
  }
}
