/*
 * Runs a horizontally scrolling, circularly wrapping carousel of menu screens held under a
 * container and moved by a ScrollRect. The menu list is rebuilt from the container's children
 * through a filter callback. Each frame, Update springs the scroll content toward the unwrapped
 * page targetMenu unless the user is dragging, and pans the starfield by the content's movement.
 * updateMenuLayouts keeps only the nearest page and its two neighbours active and places them
 * around the scroll position, so the content position can grow without bound while the menus
 * repeat. Drag and scroll events clear or set the dragging flag, and OnEndDrag chooses the next
 * target from position and fling velocity.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using I2.Loc;

/// <summary>
/// OnScroll below is the IScrollHandler entry point, so mouse-wheel and trackpad input go through
/// the same drag and snap logic as touch drags.
/// </summary>
public class UICarouselMenu : UIScreen, IScrollHandler
{
    /// <summary>
    /// Canvas takes the page width from the canvas; Content takes it from the rect width of the
    /// first listed menu.
    /// </summary>
    public enum MenuWidthType
    {
        Canvas,
        Content
    }

    /// <summary>
    /// Returns whether a container child is listed and kept active; BuildMenuList deactivates any
    /// child for which it returns false.
    /// </summary>
    public delegate bool ShouldShowMenuCallback(GameObject menu);

    #region Inspector
    [Tooltip("The parent of all the menu screens.")]
    public RectTransform container;
    public MenuWidthType menuWidthType = MenuWidthType.Canvas;
    public float springOnButton = 0.5f;                         // spring damping ratio after a button press
    public float springOnEndDrag = 0.23f;                       // spring damping ratio after a drag ends
    public float springAngularFreq = 1440;                      // the animation speed
    public float springVelocityScale = 1;                       // scales my delta-time in the spring calc
    public float snapBelowVelocity = 100;                       // at what point we will snap to menu
    public UIMenuMap menuMap = null;
    public Localize textTitle = null;                           // displays the caption of every menu based on its gameObject name
    public TMPro.TextMeshProUGUI textProgress;
    public ParticleStarfield starfield = null;                  // the background star control
    public float starfieldAlpha = 0.5f;                         // alpha used by the starfield
    public float waggleHintTime = 0.6f;                         // used to waggle the level select to show how to swipe
    public float waggleHintSpeed = 400f;
    #endregion

    #region Instance Data
    private ShouldShowMenuCallback callbackShouldShowMenu = null;
    private ScrollRect scroller = null;
    private float menuWidth = 1024;
    private float velocitySnap = 0;                             // the velocity of the snapping animation
    private float xOldPos = 0;                                  // starfield needs this to pan
    private bool setupPhase = true;
    /// <summary>
    /// int.MaxValue means no target has been chosen yet, which Start checks. Otherwise this is an
    /// unwrapped page index, so it may be negative or larger than the menu count.
    /// </summary>
    private int targetMenu = int.MaxValue;
    private float springDampingRatio = 0;
    private float starfieldAlphaPrev = 0;
    private static StringBuilder termBuilder = new StringBuilder(32);
    private List<GameObject> menus = new List<GameObject>(16);  // list of screens ordered first to last
    private bool dragging = false;                              // user dragging the screens
    private bool scrolling = false;
    private float timeLastScroll = 0;
    /// <summary>
    /// updateMenuLayouts fills at most three slots: the nearest page and one neighbour on each
    /// side, including neighbours reached by wrapping.
    /// </summary>
    private GameObject[] activeMenus = new GameObject[8];
    private int countActive = 0;
    #endregion

    #region Properties
    public bool isInitialized { get { return scroller != null; } }
    #endregion

    #region Monobehaviour
    /// <summary>
    /// Jumps to the first menu only if nothing has set a target yet, so a JumpToMenu call made
    /// before Start is kept.
    /// </summary>
    void Start()
    {
        if (targetMenu == int.MaxValue)
        {
            SwitchToMenu(0, true);
        }
    }

    void Awake()
    {
        callbackShouldShowMenu = DefaultShouldShowMenu;
        BuildMenuList();
    }

    /// <summary>
    /// BuildMenuList must run before the scroller is read below, because it is what resolves the
    /// scroller on first use.
    /// </summary>
    void OnEnable()
    {
        setupPhase = true;
        scrolling = false;
        dragging = false;
        velocitySnap = 0;
        timeLastScroll = 0;

        BuildMenuList();

        if (starfield)
        {
            starfield.gameObject.SetActive(true);
            starfieldAlphaPrev = starfield.alpha;
            starfield.alpha = starfieldAlpha;
        }
        if (menuMap)
        {
            GameObject containerMap = menuMap.transform.parent.gameObject;
            if (containerMap)
            {
                UIFader fader = containerMap.GetComponent<UIFader>();
                fader.alpha = 1;
                containerMap.SetActive(true);
            }
        }
        // Syncing the last position keeps the starfield from jumping on the first Update after the
        // screen is enabled.
        xOldPos = scroller.content.anchoredPosition.x;
        updateMenuLayouts();
        springDampingRatio = springOnButton;
        if (menuMap)
        {
            menuMap.refresh(ShouldShowMenuByIndex);
        }
    }

    /// <summary>
    /// targetMenu is left unchanged, so after refiltering the carousel springs toward the same page
    /// index in the new list.
    /// </summary>
    public void SetMenuFilter(ShouldShowMenuCallback callback)
    {
        this.callbackShouldShowMenu = callback;
        BuildMenuList();
        updateMenuLayouts();
    }

    /// <summary>
    /// A null filter lists every non-null child. The width is recalculated afterwards because
    /// Content mode reads it from the first listed menu.
    /// </summary>
    public void BuildMenuList()
    {
        if (scroller == null)
        {
            scroller = GetComponent<ScrollRectEx>();
        }

        menus.Clear();
        foreach (Transform child in container)
        {
            if (child)
            {
                bool shouldShow = callbackShouldShowMenu == null || callbackShouldShowMenu(child.gameObject);
                child.gameObject.SetActive(shouldShow);
                if (shouldShow)
                {
                    menus.Add(child.gameObject);
                }
            }
        }
        CalculateMenuWidth();
    }

    bool DefaultShouldShowMenu(GameObject menu)
    {
        UIScreen screen = menu.GetComponent<UIScreen>();
        return screen == null || screen.shouldShow;
    }

    /// <summary>
    /// Takes an index into the container's children, not into the menus list. An out-of-range index
    /// gives false, and a null filter gives true.
    /// </summary>
    bool ShouldShowMenuByIndex(int indexOfChild)
    {
        if (indexOfChild < 0 || indexOfChild >= container.childCount)
        {
            return false;
        }
        if (callbackShouldShowMenu != null)
        {
            return callbackShouldShowMenu(container.GetChild(indexOfChild).gameObject);
        }
        return true;
    }

    /// <summary>
    /// Putting setupPhase back means that the first layout after the next enable changes the title
    /// without shaking it.
    /// </summary>
    void OnDisable()
    {
        if (starfield)
        {
            starfield.alpha = starfieldAlphaPrev;
        }
        setupPhase = true;
    }

    void Update()
    {
        CalculateMenuWidth();

        // From here on, title changes made by updateMenuLayouts shake the title.
        setupPhase = false;

        // inertia is not always such a good idea, sometimes it should be turned off
        scroller.inertia = dragging;

        // the existing position of the list
        Vector2 pos = scroller.content.anchoredPosition;

        // if the scrollview is in a dynamic state, we simply snap
        if (!dragging)
        {
            // For example, a width of 1024 and targetMenu 2 give a target x of -2048. The angular
            // frequency is converted from degrees to radians, so 1440 becomes 8π rad/s.
            float xTarget = -menuWidth * targetMenu;

            // the amount of animation we have to do
            float xMove = AnimationUtils.Spring(pos.x, ref velocitySnap, xTarget,
                springDampingRatio, springAngularFreq / 180 * Mathf.PI, Time.unscaledDeltaTime * springVelocityScale);

            // update the actual scroll view
            scroller.content.anchoredPosition = new Vector2(xMove, pos.y);
        }

        // move starfield
        float dx = 0.0015f * Mathf.Clamp(pos.x - xOldPos, -100, 100);
        // The per-frame movement is clamped to ±100 before scaling, so the starfield offset is at
        // most 0.15 × 7 = 1.05 per frame.
        xOldPos = pos.x;
        Vector2 offset = new Vector2(dx, 0);
        if (starfield)
        {
            starfield.AddOffset(offset * 7);
        }

        // this logic is used only when inertia-scrolling, we may want to end scrolling here and drag or snap
        if (scrolling)
        {
            // A wheel scroll is treated as finished once horizontal velocity falls below
            // snapBelowVelocity and at least 0.15 s of real time have passed since the last scroll
            // event.
            if (Mathf.Abs(scroller.velocity.x) < snapBelowVelocity && Time.unscaledTime - timeLastScroll > 0.15f)
            {
                OnEndDrag();
            }
        }
    }

    /// <summary>
    /// In Content mode with an empty menu list, the previous width is kept.
    /// </summary>
    void CalculateMenuWidth()
    {
        if (menuWidthType == MenuWidthType.Canvas)
        {
            menuWidth = UIUtility.CalculateCanvasWidth(this.gameObject);
        }
        else if (menus.Count > 0)
        {
            RectTransform rect = menus[0].transform as RectTransform;
            this.menuWidth = rect.rect.width;
        }
    }
    #endregion

    #region Accessors
    public int currentMenu
    {
        get
        {
            // Rounds to the nearest unwrapped page and then wraps it into range. For example, x =
            // -5120, width 1024 and 4 menus give page 5, which wraps to 1; x = +1024 gives -1,
            // which wraps to 3.
            int value = Mathf.RoundToInt(-scroller.content.anchoredPosition.x / menuWidth);
            int count = menus.Count;
            value %= count;
            value = (value < 0) ? value + count : value;
            return value;
        }
    }

    /// <summary>
    /// Returns -1 for a menu that is not listed. Otherwise it returns the wrapped distance in pages
    /// between the scroll position and that menu, clamped to 0..1, where 0 means centred.
    /// </summary>
    public float GetProximityTo(GameObject menu)
    {
        float index = -1;
        for (int i = 0, n = menus.Count; i < n; i++)
        {
            if (menus[i] == menu)
            {
                index = i;
                break;
            }
        }
        if (index < 0)
        {
            return index;
        }

        float max = menus.Count;
        float current = -scroller.content.anchoredPosition.x / menuWidth;
        current %= max;
        // Picks the nearer way around the ring. With 4 menus, index 0 and position 3.8: 3.8 > 2,
        // so current becomes -0.2 and the result is 0.2.
        if (current > index + 0.5f * max)
        {
            current -= max;
        }
        else if (current < index - 0.5f * max)
        {
            current += max;
        }

        return Mathf.Clamp01(Mathf.Abs(current - index));
    }

    public int countMenus { get { return menus.Count; } }
    public GameObject GetMenuAt(int index) { return menus[index]; }
    public int FindMenuByName(string nameStr)
    {
        for (int i = 0, n = menus.Count; i < n; i++)
        {
            if (menus[i].name == nameStr)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// If the list is empty, Awake is called to install the default filter and build the list. A
    /// name that is not found gives -1, which SwitchToMenu wraps to the last menu.
    /// </summary>
    public void JumpToMenu(string name)
    {
        if (menus.Count == 0)
        {
            Awake();
        }
        SwitchToMenu(FindMenuByName(name), true);
    }
    #endregion

    #region Navigation
    public void SwitchToMenu(int index, bool alwaysJump = false)
    {
        CalculateMenuWidth();

        int count = menus.Count;
        // Wraps any index into 0..count-1; for example, -1 with 5 menus becomes 4.
        index = ((index % count) + count) % count;

        // subjective value meaning the current index
        int current = Mathf.RoundToInt(-scroller.content.anchoredPosition.x / menuWidth);

        // find the closest index to the one we want
        int candidate = current / count * count + index;
        if ((candidate - current) >= count / 2)
        {
            targetMenu = candidate - count;
        }
        else if ((current - candidate) > count / 2)
        {
            targetMenu = candidate + count;
        }
        else
        {
            targetMenu = candidate;
        }

        // owing to the bizarre nature of the spring animation we have to make it expecially sluggish at times
        // and we must remember to set it back or we could introduce artefacts while dragging.
        springDampingRatio = springOnButton;

        // Is there any point in animating it? Generally no, if we plan to enter the level
        if (Mathf.Abs(targetMenu - current) > 2 || alwaysJump)
        {
            scroller.inertia = false;
            scroller.velocity = Vector2.zero;
            scroller.content.anchoredPosition = new Vector2(-targetMenu * menuWidth, 0);
        }
        updateMenuLayouts();
    }

    /// <summary>
    /// Steps from targetMenu rather than from the displayed page, so repeated presses add up before
    /// the animation catches up.
    /// </summary>
    public void GotoPrevMenu()
    {
        SwitchToMenu(targetMenu - 1);
    }

    public void GotoNextMenu()
    {
        SwitchToMenu(targetMenu + 1);
    }

    /// <summary>
    /// After a real-time delay, moves the container left at waggleHintSpeed units per second for
    /// waggleHintTime seconds. This runs as a drag so Update's spring does not pull against it, and
    /// OnEndDrag then snaps back. The profile is saved only when MarkConceptSeen returns true.
    /// </summary>
    public IEnumerator WaggleAfterDelay(float delay, string concept = null)
    {
        yield return new WaitForSecondsRealtime(delay);

        OnBeginDrag();
        float timeStart = Time.unscaledTime;
        while (true)
        {
            float delta = Time.unscaledTime - timeStart;
            if (delta > waggleHintTime)
            {
                break;
            }
            container.anchoredPosition += Vector2.left * Time.unscaledDeltaTime * waggleHintSpeed;
            OnScrollMenus(Vector2.zero);
            yield return null;
        }
        OnEndDrag();

        if (concept != null)
        {
            if (Profile.current.MarkConceptSeen(concept))
            {
                Profile.current.Save();
            }
        }
    }
    #endregion

    #region Drag and Scroll
    /// <summary>
    /// The position argument is ignored; the layout is recomputed from the scroller's content.
    /// </summary>
    public void OnScrollMenus(Vector2 pos)
    {
        updateMenuLayouts();
    }

    public void OnBeginDrag()
    {
        dragging = true;
    }

    /// <summary>
    /// Sets targetMenu to the nearest page and reduces current to its fractional part. A fast fling
    /// whose rounding went against its direction moves one more page. For example, at page 2.3 with
    /// velocity -1000, velocitySnap is -2000, so the target goes from 2 to 3.
    /// </summary>
    public void OnEndDrag()
    {
        dragging = false;
        scrolling = false;
        float current = -scroller.content.anchoredPosition.x / menuWidth;
        targetMenu = Mathf.RoundToInt(current);
        current -= Mathf.Floor(current);

        springDampingRatio = springOnEndDrag;
        if (!Mathf.Approximately(scroller.velocity.x, 0))
        {
            velocitySnap = (scroller.velocity.x) * 2;
            if (velocitySnap < -1750 && current < 0.5f)
            {
                targetMenu += 1;
                springDampingRatio = springOnButton;
            }
            else if (velocitySnap > 1750 && current > 0.5f)
            {
                targetMenu -= 1;
                springDampingRatio = springOnButton;
            }
        }
    }

    /// <summary>
    /// Marks a drag so the spring stops. Update ends it once the content slows down and the scroll
    /// events stop.
    /// </summary>
    public void OnScroll(PointerEventData data)
    {
        scrolling = true;
        timeLastScroll = Time.unscaledTime;
        OnBeginDrag();
    }
    #endregion

    #region Menu Wrapping
    // this is a circularly wrapping list, as the user scrolls you have to move the menus into view
    void updateMenuLayouts()
    {
        int count = menus.Count;
        if (count == 0)
        {
            return;
        }
        float xScroll = -scroller.content.anchoredPosition.x;
        float page = xScroll / menuWidth;
        if (menuMap)
        {
            menuMap.setRingPosition(page);
        }
        int zeroIndex = Mathf.RoundToInt(page);
        float center = menuWidth * zeroIndex;
        zeroIndex %= count;
        zeroIndex = (zeroIndex < 0) ? zeroIndex + count : zeroIndex;
        GameObject current = null;

        countActive = 0;
        for (int i = 0; i < count; i++)
        {
            GameObject child = menus[i];
            bool condLeft = i == 0 && zeroIndex == count - 1;
            bool condRight = i == count - 1 && zeroIndex == 0;
            int shift = i == zeroIndex ? 0 : condLeft ? 1 : condRight ? -1 : i - zeroIndex;
            bool isActiveMenu =
                    (i >= zeroIndex - 1 && i <= zeroIndex + 1)
                || (i == 0 && zeroIndex == count - 1)
                || (i == count - 1 && zeroIndex == 0);
            if (isActiveMenu)
            {
                activeMenus[countActive++] = child;
            }
            else
            {
                child.SetActive(false);
            }
            if (isActiveMenu)
            {
                RectTransform rect = child.transform as RectTransform;
                rect.anchoredPosition = new Vector2(center + menuWidth * shift, 0);
            }
            if (i == zeroIndex)
            {
                current = child;
            }
        }
        // Activation is done in a second pass, after every menu that is not a neighbour has been
        // deactivated.
        for (int i = 0; i < countActive; i++)
        {
            activeMenus[i].SetActive(true);
        }

        // update current level string
        if(textTitle)
        {
            // The title term is built from the nearest menu's object name. It is set, and the
            // title shaken outside the setup phase, only when it differs from the current term.
            termBuilder.Length = 0;
            termBuilder.Append("Settings/Title/").Append(current.name);
            if (termBuilder.CompareTo(textTitle.Term) != 0)
            {
                if (!setupPhase)
                {
                    textTitle.GetComponent<ShakeIt>().StartShaking();
                }
                textTitle.SetTerm(termBuilder.ToString());
            }
        }
    }
    #endregion
}
