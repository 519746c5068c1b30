/*
 * Manages the player's upcoming moves: a list of tools drawn from a card deck, a remaining-move
 * counter, and the UI view that shows them. Setup sets the move count and then builds the deck,
 * which clears the list, refills it through populateTools and resets effects; later
 * generateNewTool draws into the front and consumes a move. LateUpdate pushes the list, selection
 * and move count to the view each frame. Coroutines tick bonus moves in one at a time, keep laser
 * beams aimed from a cell to the tool frame, and run a pinwheel and glow effect that inserts a
 * wild move. SaveState and LoadState write and read tools, selection and deck in one fixed order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fabric;
using CodeStage.AntiCheat.ObscuredTypes;

public class Toolbox : MonoBehaviour
{
    #region Unity Editor

    public GameObject prefabLaser;

    public ColorSet colorset;

    [Header("Audio")]
    public string soundBonusTickUp;
    public string soundWildMoveAwarded;

    #endregion

    #region Tool Queue

    [System.Serializable]
    public class Tool : ICard
    {
        public enum Type
        {
            MixColor,
            DeleteEdge,
        };

        public Type                     type;
        public Foam.Cell.Color          color;
        /// <summary>
        /// Exposed through countCards; defaults to 1.
        /// </summary>
        public int                      cards = 1;

        /// <summary>
        /// Builds a MixColor tool. Passing Color.wild produces the wild move that
        /// injectWildMoveAtTop inserts.
        /// </summary>
        public  Tool(Foam.Cell.Color _color, int _cards = 1)             { type = Type.MixColor; color = _color; cards = _cards; }
        public  Tool(Type _type, Foam.Cell.Color _color = Foam.Cell.Color.clear, int _cards = 1)    { type = _type; color = _color; cards = _cards; }

        public int  countCards  { get { return cards; } }
    };
    /// <summary>
    /// generateNewTool inserts at index 0, so the newest tool is at the front. After a fill from an
    /// empty list, the selection is the last element, which is the oldest tool.
    /// </summary>
    List<Tool>                      tools = new List<Tool>(8);

    #endregion

    #region Properties

    ObscuredInt                     numMoves;                       //Remaining moves. This should only be decremented by generateNewTool().
    ObscuredInt                     bonusMovesRemaining = 0;        //Bonus moves yet to be added for effect, so they can be added over a few frames.
    int                             currentToolIndex = -1;           //Index into "tools" of current selected "toolIndicator".
    bool                            isInfinitePuzzle;

    /// <summary>
    /// Returns null while the index is -1, which SetDeck sets before refilling.
    /// </summary>
    public Tool     toolCurrent     { get { int index = currentToolIndex; return (index < 0) ? null : tools[index]; } }
    public int      countMoves      { get { return numMoves; } }


    #endregion

    #region Interface Methods Called By Game

    public void     pulseCurrentTool() { view.pulseCurrentTool(); }

    public void Setup(LevelAsset puzzle, UIToolboxView view)
    {
        isInfinitePuzzle = puzzle.isInfinite;
        this.view = view;
        // Infinite puzzles resume from the profile's stored remaining moves, unless there is no
        // profile or the level is a test level. Otherwise the level's starting count is used.
        numMoves = (isInfinitePuzzle && Profile.current && !puzzle.isTestLevel) ? Profile.current.infinite.remainingMoves : puzzle.movesToStart;
        // The view must already be assigned here, because the refill reads view.numVisibleTools
        // and calls view.adjustHotspot.
        SetDeck(puzzle.toolbox, puzzle.shuffledDeck);
    }

    public void ChangeView(UIToolboxView viewNew)
    {
        // With no current view the method returns at once, and viewNew is not adopted.
        if (view == null)
            return;

        view.reset(numMoves);
        // The old view's pinwheel and glow are hidden before the swap. The second resetPinwheel
        // then hides the new view's effect objects.
        resetPinwheel();

        viewNew.reset(numMoves);
        view = viewNew;
        resetPinwheel();
    }

    void populateTools()
    {
        // Example: with 2 moves, no tools and 3 visible slots, countTools is 3. The third
        // generateNewTool call hits the move limit (index+1 = 2) and returns null, so only 2 tools
        // are added.
        if (numMoves > tools.Count)
        {
            int countTools = view.numVisibleTools - tools.Count;
            for (int i = 0; i < countTools; ++i)
            {
                generateNewTool(false);
            }
        }
    }

    #endregion

    #region Unity Methods

    private void Awake()
    {
        // We assume that when this object is created, the UIGame is already prepared and whatnot
        canvas = GetComponentInParent<Canvas>();
    }

    void LateUpdate ()
    {
        // Running in LateUpdate lets the view show the list, selection and move count as they
        // stand after this frame's other updates.
        if (view && view.gameObject)
            view.DoUpdate(tools, currentToolIndex, numMoves, colorset);
	}

    public void reset()
    {
        resetPinwheel();

        // This also halts laser coroutines, which would otherwise destroy their own beams. That is
        // why the remaining lasers are destroyed here.
        StopAllCoroutines();

        //Remove any current lasers from previous game session.
        for (int i = lasers.Count - 1; i >= 0; --i)
        {
            GameObject objLaser = lasers[i];
            if (objLaser)
                Object.Destroy(objLaser);
        }
        lasers.Clear();

        // Pending bonus ticks are dropped because the coroutine that applied them was stopped
        // above.
        bonusMovesRemaining = 0;

        if (view)
            view.reset(numMoves);
    }

    #endregion

    #region Tool Activation

    /// <summary>
    /// Source of every new tool. LoadState replaces it wholesale.
    /// </summary>
    CardDeck<Tool> deck = new CardDeck<Tool>();

    public void SetDeck(Tool[] definition, bool shuffled = true)
    {
        deck.Build(definition, shuffled);

        // The list is emptied and the selection set to -1 before populateTools, so the refill
        // rebuilds the selection from scratch. reset afterwards clears effects and refreshes the
        // view with the move count.
        tools.Clear();
        currentToolIndex = -1;
        populateTools();
        reset();
    }

    //Generate a new tool at top of queue. If 'popMove' is true, then it fills the void created after a move is consumed.
    public Tool generateNewTool(bool popMove = true)
    {
        // Trace: with 3 moves and index 2, index+1 reaches 3, so no tool is drawn. On a pop, the
        // selection and the move count both drop by one, giving index 1 and 2 moves.
        if (currentToolIndex + 1 >= numMoves)
        {
            //Stop at the boundary where moves remaining limits number of useable tools.
            if (currentToolIndex >= 0 && popMove == true)
            {
                currentToolIndex--;
                numMoves--;
            }
            return null;
        }

        Tool tool = deck.Draw();

        // Without popMove, the index advances with the insertion and keeps addressing the same
        // tool. With popMove, the index stays fixed while everything shifts back one slot, so it
        // now addresses the tool that was one position nearer the front.
        tools.Insert(0, tool);
        view.adjustHotspot(1f);
        currentToolIndex += popMove ? 0 : 1;
        // Only a pop consumes a move; a fill leaves numMoves unchanged.
        numMoves += popMove ? -1 : 0;

        return tool;
    }

    public void animateMoveBonus(int bonus)
    {
        // While the counter is already animating, the bonus is added to the running loop's pending
        // count instead of starting a second loop.
        if (view.animatorMovesCount.GetBool("Changing"))
            bonusMovesRemaining += bonus;
        else
            StartCoroutine(animationUpdateMovesCount(bonus));
    }

    IEnumerator animationUpdateMovesCount(int amount)
    {
        // Assigned rather than added, so a leftover count from a stopped run is replaced.
        bonusMovesRemaining = amount;
        while (bonusMovesRemaining > 0)
        {
            view.animatorMovesCount.SetBool("Changing", true);
            view.animatorMovesCount.SetTrigger("TickUp");
            EventManager.Instance.PostEvent(soundBonusTickUp);

            yield return null;

            // Each tick moves one bonus move into numMoves after a frame and mirrors it in the
            // infinite profile. It then refills any tools the higher count now allows. For
            // example, a bonus of 3 takes three ticks about 0.15 s apart.
            bonusMovesRemaining--;
            numMoves++;
            if (Profile.current != null && isInfinitePuzzle)
                Profile.current.infinite.AdjustMoves(1);

            populateTools();

            yield return new WaitForSeconds(0.15f);
        }
        view.animatorMovesCount.SetBool("Changing", false);
    }

    #endregion

    #region Laser Icon

    List<GameObject> lasers = new List<GameObject>(16);

    public void createLaserFrom(Foam.Cell cell, Color color)
    {
        // Scale laser based on zoom ratio since it will appear to get bigger if we zoom in.
        float zoomRatio = Camera.main.GetComponent<CameraZoomRelative>().zoomRatio;

        LaserBeam laser = Object.Instantiate(prefabLaser,  transform, true).GetComponent<LaserBeam>();
        laser.transform.localScale *= zoomRatio;
        // The beam takes its RGB from the argument but keeps the prefab's own alpha.
        laser.color = color.SetAlpha(laser.color.a);

        StartCoroutine(updateLaserBeam(laser, cell));
    }

    IEnumerator updateLaserBeam(LaserBeam laser, Foam.Cell cell)
    {
        lasers.Add(laser.gameObject);

        // The beam lasts while the laser is enabled and the cell is alive and still mixes to the
        // color captured here. Any color change ends it.
        Foam.Cell.Color colorStart = cell.colorMixesTo;

        Camera cameraUI = canvas.worldCamera;
        Camera cameraGame = Camera.main;

        Vector3 pos = Vector2.zero;

        while (laser.enabled && !cell.isDead && cell.colorMixesTo == colorStart)
        {
            // A cell with no edges keeps the last computed center, which starts at the origin.
            if (cell.edges.Count > 0)
                pos = cell.calculateCenter();

            laser.posStart = pos;
            // The tool frame's position goes through the UI camera's viewport into the game
            // camera's world space, so the beam ends where the frame appears on screen.
            Vector3 posView = cameraUI.WorldToViewportPoint(view.xfmToolFrame.position);
            laser.posEnd = cameraGame.ViewportToWorldPoint(posView);

            // Both ends are fixed at z = -1.
            laser.posStart.z = laser.posEnd.z = -1f;

            yield return null;
            // Follows the cell into any cell it merged into, so merges do not end the beam.
            cell = cell.findMergedCell();
        }

        // Removing the beam from lasers lets fadeGlow's wait loop end once the last beam finishes.
        lasers.Remove(laser.gameObject);
        Destroy(laser.gameObject);
    }


    #endregion

    #region Fancy Wild Move Award

    public void     injectWildMoveAtTop()
    {
        // The wild tool goes in just after the previous selection and becomes the current tool,
        // with one extra move to match it.
        currentToolIndex++;
        numMoves++;

        tools.Insert(currentToolIndex, new Tool(Foam.Cell.Color.wild));

        EventManager.Instance.PostEvent(soundBonusTickUp);
        EventManager.Instance.PostEvent(soundWildMoveAwarded);
    }

    public void animateFancyWildMoveReward()
    {
        // Both coroutines are restarted so a repeated award begins a fresh effect. spinPinwheel
        // keeps running until fadePinwheel deactivates the object.
        view.xfmPinwheel.gameObject.SetActive(true);

        if (coroFadePinwheel != null)          StopCoroutine(coroFadePinwheel);
        if (coroSpinPinwheel != null)          StopCoroutine(coroSpinPinwheel);

        coroFadePinwheel = StartCoroutine(fadePinwheel());
        coroSpinPinwheel = StartCoroutine(spinPinwheel());

        view.xfmGlow.gameObject.SetActive(true);
        if (coroFadeGlow != null)
        {
            StopCoroutine(coroFadeGlow);
        }
        coroFadeGlow = StartCoroutine(fadeGlow());
    }

    void resetPinwheel()
    {
        // The angle is cleared even without a view, so the next spin starts from zero.
        anglePinwheel = 0f;
        if (view == null)
            return;

        Transform xfmPinwheel = view.xfmPinwheel;
        if (xfmPinwheel && xfmPinwheel.gameObject)
        {
            if (coroFadePinwheel != null)
                StopCoroutine(coroFadePinwheel);
            if (coroSpinPinwheel != null)
                StopCoroutine(coroSpinPinwheel);

            xfmPinwheel.gameObject.SetActive(false);
            xfmPinwheel.GetComponent<CanvasRenderer>().SetAlpha(0f);
        }

        Transform xfmGlow = view.xfmGlow;
        if (xfmGlow && xfmGlow.gameObject)
        {
            if (coroFadeGlow != null)
                StopCoroutine(coroFadeGlow);

            xfmGlow.gameObject.SetActive(false);
            xfmGlow.GetComponent<UIFader>().alpha = 0f;
        }

        // Clearing the handles makes later calls skip stopping coroutines that have already ended.
        coroFadeGlow = coroFadePinwheel = coroSpinPinwheel = null;
    }

    System.Collections.IEnumerator fadePinwheel()
    {
        CanvasRenderer renderer = view.xfmPinwheel.GetComponent<CanvasRenderer>();
        yield return StartCoroutine(renderer.fadeIn(1f));

        // The wild move is added at full pinwheel opacity, between the fade in and the fade out.
        injectWildMoveAtTop();

        renderer = view.xfmPinwheel.GetComponent<CanvasRenderer>();
        yield return StartCoroutine(renderer.fadeOut(1f));

        view.xfmPinwheel.gameObject.SetActive(false);
    }

    System.Collections.IEnumerator fadeGlow()
    {
        UIFader fader = view.xfmGlow.GetComponent<UIFader>();
        ShakeIt motion = view.xfmGlow.GetComponent<ShakeIt>();
        motion.StartShaking(1);
        yield return fader.fadeTo(1f);

        motion = view.xfmGlow.GetComponent<ShakeIt>();
        motion.StartShaking(0);
        // The glow holds while any laser beam is alive, checking every 0.1 s.
        while (lasers.Count > 0)
            yield return new WaitForSeconds(0.1f);

        motion.Stop();

        fader = view.xfmGlow.GetComponent<UIFader>();
        yield return fader.fadeTo(0f);
        view.xfmGlow.gameObject.SetActive(false);
    }

    System.Collections.IEnumerator spinPinwheel()
    {
        while (view.xfmPinwheel.gameObject.activeSelf)
        {
            // Turns at 45 degrees per second of smoothed frame time, accumulating in
            // anglePinwheel.
            anglePinwheel += Time.smoothDeltaTime * 45f;
            view.xfmPinwheel.rotation = Quaternion.AngleAxis(anglePinwheel, Vector3.forward);

            yield return null;
        }
    }

    Canvas      canvas;
    float       anglePinwheel = 0f;
    Coroutine   coroFadePinwheel = null;
    Coroutine   coroSpinPinwheel = null;
    Coroutine   coroFadeGlow = null;

    #endregion

    #region State

    const ushort                STREAM_VERSION = 1;

    UIToolboxView               view;

    public void     SaveState(System.IO.Stream stream, System.Runtime.Serialization.IFormatter formatter)
    {
        // The fields are written as version, tools, index, then deck, and LoadState reads them
        // back in that same order.
        formatter.Serialize(stream, STREAM_VERSION);
        formatter.Serialize(stream, tools);
        formatter.Serialize(stream, currentToolIndex);
        formatter.Serialize(stream, deck);
    }

    //Must be called after "Setup()" is called at level start.
    public void     LoadState(System.IO.Stream stream, System.Runtime.Serialization.IFormatter formatter)
    {
        // The version is read and discarded. numMoves is not in the stream, so its value comes
        // from Setup.
        formatter.Deserialize(stream);
        tools = (List<Tool>)formatter.Deserialize(stream);
        currentToolIndex = (int)formatter.Deserialize(stream);
        deck = (CardDeck<Tool>)formatter.Deserialize(stream);

        // Generate new tools up to our number of moves
        populateTools();

        // Hides effects and pushes the current move count to the view.
        reset();
    }
    #endregion
}
