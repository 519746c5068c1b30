/*
 * Picks and preloads music programs, each played by an Animator through its "intensity" integer
 * and "pause" bool. The static Preload uses the instance last set in Awake or OnEnable. It finds a
 * program by its state machine object's name and loads the clips of that object's child
 * AudioSources. Then it pauses every other program and unloads those sharing its bundleID.
 */
using System;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    #region Data

    [Serializable]
    public class Music
    {
        public Animator stateMachine;

        [Tooltip("Loading a song in this bundle will unload any other song's audio data in the same bundle.")]
        public int bundleID;

        /// <summary>
        /// Lets `if (music)` stand in for a null check.
        /// </summary>
        public static implicit operator bool(Music c) { return (c != null); }

        public int intensity
        {
            // Without an Animator, intensity reads 0 and paused reads true, and the setters do
            // nothing.
            get { return stateMachine ? stateMachine.GetInteger("intensity") : 0; }
            set { if (stateMachine) stateMachine.SetInteger("intensity", value); }
        }

        public bool paused
        {
            get { return stateMachine ? stateMachine.GetBool("pause") : true; }
            set { if (stateMachine) stateMachine.SetBool("pause", value); }
        }

        public void Play()
        {
            paused = false;
            // Keeps any nonzero intensity and only raises 0 to 1.
            if (intensity == 0)
                intensity = 1;
        }

        public void Stop()
        {
            paused = false;
            intensity = 0;
        }

        public void QuickDropToLowestIntensity()
        {
            intensity = 4;
        }

        // preloading massive audio clips can take awhile (sometimes seconds or longer!)
        // it's recommended to do it far in advance when song is known to be needed

        public void Load()
        {
            var tf = stateMachine.transform;
            // Only direct children of the state machine object are checked.
            for (int i = 0; i < tf.childCount; i++)
            {
                var audio = tf.GetChild(i).GetComponent<AudioSource>();
                // Skips clips already loaded or loading, so calling Load again issues no new
                // requests.
                if (audio && audio.clip && 
                    audio.clip.loadState != AudioDataLoadState.Loaded && 
                    audio.clip.loadState != AudioDataLoadState.Loading)
                    audio.clip.LoadAudioData();
            }
        }

        public void Unload()
        {
            var tf = stateMachine.transform;
            for (int i = 0; i < tf.childCount; i++)
            {
                var audio = tf.GetChild(i).GetComponent<AudioSource>();
                if (audio && audio.clip && 
                    audio.clip.loadState != AudioDataLoadState.Unloaded)
                    audio.clip.UnloadAudioData();
            }
        }
    }

    #endregion

    public Music[] programs;

    [NonSerialized]
    public static Music current = null;

    protected static MusicManager instance = null;

    //-------------------------------------------------------------------------------------------------

    private void Awake()
    {
        // this can be instantiated per-level, i.e. we expect one instance per level!
        instance = this;
    }

    private void OnEnable()
    {
        instance = this;
    }

    public static bool Preload(string name)
    {
        var music = instance.Find(name);
        if (music == null)
            return false;

        // Set only when a match is found, and before loading begins.
        current = music;

        music.Load();

        // unload any other song's audio data in the same bundle (context)

        foreach (var m in instance.programs)
        {
            if (m != music)
            {
                // Every other program is paused, but only those in the same bundle lose their
                // audio data.
                m.paused = true;

                if (m.bundleID == music.bundleID)
                    m.Unload();
            }
        }

        return true;
    }

    protected Music Find(string name)
    {
        for (int i = 0; i < programs.Length; i++)
        {
            // Compares against the state machine object's name, and the first match wins when
            // names repeat.
            if (programs[i].stateMachine.gameObject.name == name)
                return programs[i];
        }

        return null;
    }
}
