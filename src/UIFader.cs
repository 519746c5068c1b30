/*
 * Fades a UI object's opacity in or out over a set number of seconds, using unscaled time so fades
 * still run while Time.timeScale is 0. Alpha is read and written through a CanvasGroup when one is
 * present, otherwise through a CanvasRenderer; both are cached in Awake. fadeTo may activate the
 * object, cancels any fade already running, can snap alpha to the starting end, and sends a start
 * event. It then runs animateAlphaTo as a coroutine, which steps alpha each frame, sends the
 * matching end event and, with manageActivation set, deactivates the object after a fade to zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class UIFader : MonoBehaviour
{
    /// <summary>
    /// ExecuteEvents.Execute sends these events to this GameObject alone, so a receiver must sit on
    /// the same object; UITriggerBase implements all four.
    /// </summary>
    public interface IFadeInEndHandler : IEventSystemHandler
    {
        void OnFadeInEnd();
    }

    public interface IFadeInStartHandler : IEventSystemHandler
    {
        void OnFadeInStart();
    }

    public interface IFadeOutEndHandler : IEventSystemHandler
    {
        void OnFadeOutEnd();
    }

    public interface IFadeOutStartHandler : IEventSystemHandler
    {
        void OnFadeOutStart();
    }

    [Tooltip("Fade time in seconds")]
    [FormerlySerializedAs("fullFadeTime")]
    public float timeFadeIn = 0.3f;

    [Tooltip("Fade-out time in seconds")]
    public float timeFadeOut = 0.3f;

    [Tooltip("Number of frames to delay before fading in")]
    public int delayOnFadeIn;

    [Tooltip("Automatically sets the active state of the object when fading in and out.")]
    public bool manageActivation = true;

    private CanvasRenderer rendrr;
    private CanvasGroup cgroup;

    public float alpha
    {
        get
        {
            return getAlpha();
        }
        set
        {
            setAlpha(value);
        }
    }

    public void fadeIn()
    {
        fadeTo(1f);
    }

    public void fadeOut()
    {
        fadeTo(0f);
    }

    /// <summary>
    /// Only a target of exactly 0 counts as a fade-out; any other target, such as 0.5, uses
    /// timeFadeIn and sends the fade-in events. Returns null and starts nothing while the object is
    /// still inactive in the hierarchy, for example under an inactive parent.
    /// </summary>
    public Coroutine fadeTo(float alpha, bool resetAlpha = true)
    {
        if (manageActivation)
        {
            gameObject.SetActive(true);
        }

        if (!gameObject.activeInHierarchy)
        {
            return null;
        }

        StopAllCoroutines();

        var isFadeOut = alpha == 0f;

        if (resetAlpha)
        {
            setAlpha(isFadeOut ? 1f : 0f);
        }

        if (isFadeOut)
        {
            ExecuteEvents.Execute<IFadeOutStartHandler>(gameObject, null, (x, y) => x.OnFadeOutStart());
        }
        else
        {
            ExecuteEvents.Execute<IFadeInStartHandler>(gameObject, null, (x, y) => x.OnFadeInStart());
        }

        return StartCoroutine(animateAlphaTo(
            alpha,
            isFadeOut ? timeFadeOut : timeFadeIn
        ));
    }

    private float getAlpha()
    {
        return cgroup
            ? cgroup.alpha
            : rendrr
            ? rendrr.GetAlpha()
            : 0f;
    }

    private void setAlpha(float value)
    {
        if (cgroup)
        {
            cgroup.alpha = value;
        }
        else if (rendrr)
        {
            rendrr.SetAlpha(value);
        }
    }

    private IEnumerator animateAlphaTo(float goal, float duration)
    {
        // Stops clicks reaching a panel that is on its way out; restored once it is deactivated at
        // the end, or by a fade-in that cuts the fade-out short.
        if (manageActivation && cgroup)
        {
            cgroup.blocksRaycasts = goal != 0f;
        }

        var alpha = getAlpha();

        // The delay frames apply only to a fade-in that starts from exactly 0. Alpha is read again
        // after the wait in case something changed it meanwhile.
        if (goal == 1f && alpha == 0f)
        {
            for (var i = 0; i < delayOnFadeIn; i++)
            {
                yield return null;
            }

            alpha = getAlpha();
        }

        // Multiplying by dir turns both directions into one "reached or passed the goal" test. For
        // a fade-in from 0 over 0.3 s, factor is about 3.33 per second, so at 60 frames a second
        // alpha gains about 0.056 each frame and arrives after about 18 frames. When alpha already
        // equals goal, dir is -1 and the first step ends the loop without yielding.
        var dir = goal > alpha ? 1f : -1f;
        var alphaGoal = goal * dir;
        var factor = dir / duration;

        while (true)
        {
            alpha += Time.unscaledDeltaTime * factor;

            if (alpha * dir >= alphaGoal)
            {
                break;
            }

            setAlpha(alpha);

            yield return null;
        }

        setAlpha(goal);

        // End events go out before the deactivation below, while receivers on this object are
        // still active.
        if (goal == 0f)
        {
            ExecuteEvents.Execute<IFadeOutEndHandler>(gameObject, null, (x, y) => x.OnFadeOutEnd());
        }
        else
        {
            ExecuteEvents.Execute<IFadeInEndHandler>(gameObject, null, (x, y) => x.OnFadeInEnd());
        }

        if (manageActivation)
        {
            gameObject.SetActive(goal != 0f);

            if (goal == 0f && cgroup)
            {
                cgroup.blocksRaycasts = true;
            }
        }
    }

    private void Awake()
    {
        rendrr = GetComponent<CanvasRenderer>();
        cgroup = GetComponent<CanvasGroup>();
    }
}
