/*
 * Gathers every map node under this object and appends the gates that depend on a puzzle of the
 * assigned world. Each frame it rebuilds two line meshes joining nodes to their conditions, split
 * into open and closed paths. BeginReveal flips puzzles into view layer by layer outward from a
 * root node. Once as many flips as the world has levels have finished, it enables input and zooms
 * to the first level. The other methods refresh chosen node kinds and look nodes up in the shared
 * nodes array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ArrayExtensions;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class UIMapContainer : MonoBehaviour {
    public UIScreenMetaverse metaverse;
    public UIMapPath pathOpen;
    public UIMapPath pathClosed;
    public Material materialForLines;
    public World world;
    public UIMapNodeGate rewardProgress;
    public GameObject gates;         // parent object for all locks and bonus puzzles

    private UIMapNode[] nodes;
    /// <summary>
    /// Number of nodes found among the children; GetRandomNode picks only from this leading part of
    /// nodes, never from the gates appended after it.
    /// </summary>
    private int countPuzzleNodes;
    /// <summary>
    /// Flips finished since the last reveal started from a gate, compared with the world's level
    /// count to detect the end of the reveal.
    /// </summary>
    private int countReveal = 0;
    /// <summary>
    /// Cached result of FindFirstHotNode, cleared in OnEnable and Refresh so the next call searches
    /// again.
    /// </summary>
    [NonSerialized] private UIMapNode nodeHot;

    [Fabric.FabricEvent]
    public string soundDuringReveal;
    [Fabric.FabricEvent]
    public string musicAfterReveal;

    [Header("Reveal Sequence")]
    [Range(0, 180)]
    public float angleAxisReveal = 90;
    /// <summary>
    /// Rotation in degrees over the flip's progress: 0 rising to 90 at the halfway point and back
    /// to 0, so the node is edge-on when its look changes.
    /// </summary>
    private AnimationCurve animFlip = new AnimationCurve(
        new Keyframe(0, 0),
        new Keyframe(0.5f, 90),
        new Keyframe(1, 0)
    );

    public UIMapNode GetRandomNode() {
        return nodes[UnityEngine.Random.Range(0, countPuzzleNodes)];
    }
    
    private void OnEnable() {
        nodeHot = null;
        nodes = GetComponentsInChildren<UIMapNode>();
        countPuzzleNodes = nodes.Length;
        if (this.gates && countPuzzleNodes > 0) {
            // Holds at most 32 gates; more overflows the array. A gate is added once, at its first
            // puzzle condition found in world.
            var gatesToDisplay = new UIMapNodeGate[32];
            int countGates = 0;
            foreach (Transform child in this.gates.transform) {
                var gate = child.GetComponent<UIMapNodeGate>();
                if (gate.conditions != null) {
                    for (int i = 0; i < gate.conditions.Length; i++) {
                        var puzzle = gate.conditions[i] as UIMapNodePuzzle;
                        if (puzzle != null && world.GetIndex(puzzle.puzzle) >= 0) {
                            gatesToDisplay[countGates++] = gate;
                            break;
                        }
                    }
                }
            }
            // Gates go after the child nodes, so three child nodes and two gates give a nodes
            // array of five with the gates at indices 3 and 4.
            Array.Resize(ref nodes, countPuzzleNodes + countGates);
            Array.Copy(gatesToDisplay, 0, nodes, countPuzzleNodes, countGates);
        }
    }

    private void OnDisable() {
    }

    private void Update() {
        if (this.pathOpen == null || this.pathClosed == null) return;
        bool playing = Application.isPlaying;
        pathOpen.Clear();
        pathClosed.Clear();
        for (int iNode = 0; iNode < nodes.Length; iNode++) {
            var nodeStart = nodes[iNode];
            if (nodeStart == null) continue;
            var pointStart = transform.InverseTransformPoint(nodeStart.center);
            for (int iCond = 0; iCond < nodeStart.conditions.Length; iCond++) {
                var nodeEnd = nodeStart.conditions[iCond];
                if (nodeEnd == null) continue;
                // Outside play mode every segment goes to the closed path.
                bool isOpen = playing && nodeStart.isPathOpen(iCond);
                var path = isOpen ? this.pathOpen : this.pathClosed;
                var pointEnd = transform.InverseTransformPoint(nodeEnd.center);
                Vector3 delta = (pointEnd - pointStart).normalized;
                // Each segment is shortened by both radii so it runs between node edges: a start
                // at (0,0) and an end at (1000,0), both with radius 135, give a segment from
                // (865,0) to (135,0).
                path.AddSegment(pointEnd - delta*nodeEnd.radius, pointStart+delta*nodeStart.radius);
            }
        }
        pathOpen.BuildMesh();
        pathClosed.BuildMesh();
    }

    /// <summary>
    /// Shared by all flips started from one BeginReveal call; counts how many have passed their
    /// halfway point.
    /// </summary>
    private class LayerToFlip {
        public int flipCount = 0;
        public List<UIMapNode> list = new List<UIMapNode>();
    }

    public void BeginReveal(UIMapNode nodeRoot) {
        var nodeGate = nodeRoot as UIMapNodeGate;
        // Only a gate root starts a fresh reveal: it plays the sound, clears every puzzle's reveal
        // flag and resets the finished count, while a puzzle root continues the current reveal.
        if (nodeGate != null) {
            Fabric.EventManager.Instance.PostEvent(soundDuringReveal);
            for (int i = 0; i < nodes.Length; i++) {
                var puzzle = nodes[i] as UIMapNodePuzzle;
                if (puzzle != null) {
                    puzzle.reveal = false;
                }
            }
            countReveal = 0;
        }
        // With the default 90 degrees the axis is about (0,1), so nodes flip around the vertical
        // axis.
        var axis = new Vector2(Mathf.Cos(angleAxisReveal * Mathf.Deg2Rad), Mathf.Sin(angleAxisReveal * Mathf.Deg2Rad));
        int countDelayed = 0;
        LayerToFlip flip = new LayerToFlip();
        for (int iNode = 0; iNode < nodes.Length; iNode++) {
            var puzzle = nodes[iNode] as UIMapNodePuzzle;
            if (puzzle == null || puzzle.reveal) continue;
            // Picks unrevealed puzzles that list the root as a condition, directly or through a
            // fork, and the reveal flag keeps a puzzle from flipping twice. Starts are staggered
            // 0.15 s apart, so the third begins at 0.3 s.
            if (puzzle.hasCondition(nodeRoot)) {
                flip.list.Add(puzzle);
                puzzle.reveal = true;
                StartCoroutine(flipToReveal(puzzle, axis, flip, 0.3f, countDelayed * 0.15f));
                countDelayed++;
            }
        }
    }

    IEnumerator flipToReveal(UIMapNodePuzzle node, Vector3 axis, LayerToFlip layer, float duration, float delay = 0) {
        if (delay > 0) yield return new WaitForSeconds(delay);
        float timeStart = Time.time;
        float invDuration = 1.0f / duration;
        float fract = 0.0f;
        bool trigger = true;
        var xfm = node.transform;
        while (fract < 1.0f) {
            // The node is refreshed at the halfway point, while it is edge-on. When the last node
            // of its layer gets here, each node of that layer starts the next layer.
            if (fract >= 0.5f && trigger) {
                node.Refresh();
                layer.flipCount++;
                if (layer.flipCount == layer.list.Count) {
                    foreach (var newPuzzle in layer.list) {
                        BeginReveal(newPuzzle);
                    }
                }
                trigger = false;
            }
            xfm.localRotation = Quaternion.AngleAxis(animFlip.Evaluate(fract), axis);
            yield return null;
            // Progress comes from elapsed time after each frame, so a slow frame skips ahead and
            // the loop ends once the duration has passed.
            fract = (Time.time - timeStart) * invDuration;
        }
        xfm.localRotation = Quaternion.identity;
        countReveal++;
        if (countReveal >= world.levels.Length) {
            Fabric.EventManager.Instance.PostEvent(soundDuringReveal, Fabric.EventAction.StopSoundEffect);
            metaverse.RebuildConcepts();
            yield return new WaitForSeconds(0.5f);
            Fabric.EventManager.Instance.PostEvent(musicAfterReveal);
            metaverse.screenManager.EnableInput(true);
            metaverse.ZoomTo(world.levels[0]);
        }
    }

    public void Refresh(MapPart parts = MapPart.All) {
        nodeHot = null;
        if (nodes != null && (parts & MapPart.PuzzlesAndGates) != 0) {
            // HasFlag(PuzzlesAndGates) needs every bit of that value and selects the base type;
            // otherwise Puzzles picks puzzle nodes and any other match picks gates.
            var componentTypeToRefresh = parts.HasFlag(MapPart.PuzzlesAndGates) ?
                typeof(UIMapNode) :
                    parts.HasFlag(MapPart.Puzzles) ? typeof(UIMapNodePuzzle) : typeof(UIMapNodeGate);
            // refresh all nodes
            for (int i = 0; i < nodes.Length; i++) {
                if (nodes[i] && componentTypeToRefresh.IsInstanceOfType(nodes[i])) {
                    nodes[i].Refresh();
                }
            }
        }
        // regenerate lines
        if (parts.HasFlag(MapPart.Lines)) {
            if (this.pathOpen) {
                // Turning a path off and on makes it run its disable and enable handlers again.
                this.pathOpen.enabled = false;
                this.pathOpen.enabled = true;
            }
            if (this.pathClosed) {
                this.pathClosed.enabled = false;
                this.pathClosed.enabled = true;
            }
        }
    }

    // check if the node belongs to this container
    public bool HasNode(UIMapNode node) {
        for (int i = 0; i < nodes.Length; i++) {
            if (nodes[i] == node) return true;
        }
        return false;
    }

    // find a componente tied to a puzzle level
    public UIMapNodePuzzle FindNodeFor(LevelAsset puzzle) {
        for (int i = 0; i < nodes.Length; i++) {
            var node = nodes[i] as UIMapNodePuzzle;
            if (node && node.puzzle == puzzle) return node;
        }
        return null;
    }

    // find first active node not yet unlocked in the container
    public UIMapNode FindFirstHotNode() {
        // A cached node is returned at once, and the cache, possibly null, is also returned
        // unchanged when the first node is not active. Otherwise the first active node that is not
        // unlocked is stored and returned.
        if (nodeHot != null || !nodes[0].isActive) return nodeHot;
        for (int i = 0; i < nodes.Length; i++) {
            var node = nodes[i];
            if (node != null && node.isActive && node.isUnlocked == false) {
                nodeHot = node;
                return nodeHot;
            }
        }
        return null;
    }

    public UIMapNode FindFirstDependant(UIMapNode node) {
        for (int i = 0; i < nodes.Length; i++) {
            var item = nodes[i];
            if (item == null) continue;
            // Matches only nodes that list the given node directly among their conditions, unlike
            // hasCondition, which also looks through forks.
            var index = item.conditions.FindFrom(node);
            if (index >= 0) return item;
        }
        return null;
    }

    public List<UIMapNode> FindDependants(UIMapNode parent) {
        var conditions = new List<UIMapNode>(4);
        for (int i = 0; i < nodes.Length; i++) {
            var item = nodes[i];
            if (item == null) continue;
            var index = item.conditions.FindFrom(parent);
            if (index >= 0) conditions.Add(item);
        }
        return conditions;
    }
}
