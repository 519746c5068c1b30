/*
 * After a delay, additively loads the named scene unless it is already loaded, and the wait
 * restarts whenever the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DebugSceneLoader : MonoBehaviour {
    public string sceneName = "Intro";
    public float delayBeforeLoad = 15;

    void OnEnable(){
        StartCoroutine( LoadScene() );
    }

    IEnumerator LoadScene(){
        yield return new WaitForSeconds( delayBeforeLoad );
        if( EngineUtils.IsSceneLoaded( sceneName ) )
            yield break;
        
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }
}
