/*
 * Loads the named audio scene additively unless it is already loaded, and gives FabricManager a
 * timer based on real time since startup, which Time.timeScale does not affect.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Fabric;

public class AudioSceneLoader : MonoBehaviour, ICustomTimer
{
    public string sceneName = "Audio";

    void OnEnable()
    {
        if(EngineUtils.IsSceneLoaded(sceneName))
        {
            return;
        }

        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }

    void Start()
    {
        FabricManager.Instance.RegisterCustomTimer(this);
    }

    float ICustomTimer.Get()
    {
        return Time.realtimeSinceStartup;
    }
}
