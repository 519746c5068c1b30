/*
 * Places a marker on one puzzle node of the map. The marker shows only while that node is playable
 * and its concept group is unseen. When the node has conditions, at least one of them must also
 * still be active. Refresh decides visibility, position and which child is shown, and Update keeps
 * the marker pinned to the node. Pressing it focuses the map view and opens the overlay, and
 * MarkAsSeen records the group in the profile so ShouldShowFor rejects it afterwards.
 */
using I2.Loc;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class UIMapConcept : UIMapEntity {
    public UIMapNodePuzzle attachToNode;
    public Sprite badge;
    public string conceptGroup;
    [TermsPopup("")] public string message;
    public GameObject childLocked;
    public GameObject childReady;
    public UIConceptScreen overlay;
    public GameObject burstEffect;

    /// <summary>
    /// The first Refresh runs in Start; this flag stops OnEnable from refreshing before Start has
    /// run on the first activation.
    /// </summary>
    private bool initialized = false;

    private void OnEnable() {
        if (initialized) {
            Refresh();
        }
    }

    private void Start() {
        Refresh();
        initialized = true;
    }

    public bool ShouldShowFor(UIMapNodePuzzle node) {
        //	Check if current node is the one
        if (this.attachToNode != node) return false;
        //	Check if has been seen
        var seen = Profile.current.WasConceptSeen(this.conceptGroup);
        if (seen || node.nodeState != UIMapNodePuzzle.State.Playable) return false;
        //	Check if needed condition has been met
        bool unlocked = true;
        for (int i=0; i<this.attachToNode.conditions.Length; i++) {
            unlocked &= !attachToNode.conditions[i].isActive;
        }
        // If every condition is inactive the marker is hidden; a node with no conditions skips
        // this test and can still show it.
        if (unlocked && attachToNode.conditions.Length > 0) return false;
        //	[Special] Signup screen only shown in demo mode while online
        if (this.overlay.name.Contains("Signup")) {
            if (Application.internetReachability == NetworkReachability.NotReachable) return false;
            if (Profile.current.demoMode == false) return false;
        }
        return true;
    }

    public void Refresh() {
        if (this.attachToNode == null || this.childLocked == null || childReady == null) return;
        if( ShouldShowFor(this.attachToNode) == false) {
            this.gameObject.SetActive(false);
            return;
        }
        this.transform.position = attachToNode.center;
        var nodeState = attachToNode.nodeState;
        if (nodeState == UIMapNodePuzzle.State.Playable) {
            this.childLocked.SetActive(false);
            this.childReady.SetActive(true);
        } else if (nodeState == UIMapNodePuzzle.State.Discovered) {
            this.childLocked.SetActive(true);
            this.childReady.SetActive(false);
        }
        // The burst child starts hidden on each refresh and is only turned on by
        // OnButtonShowConcept.
        burstEffect.SetActive(false);
        var image = this.childReady.GetComponent<Image>();
        if (image) {
            image.sprite = this.badge;
        }
    }

    private void Update() {
        if (this.attachToNode != null) {
            this.transform.position = attachToNode.center;
        }
    }

    public void MarkAsSeen() {
        this.gameObject.SetActive(false);
        // The profile is written to storage only when MarkConceptSeen returns true.
        if( Profile.current.MarkConceptSeen(this.conceptGroup) ) {Profile.current.Save();}
        attachToNode.ForceShowAttractor();
    }

    public void OnButtonShowConcept() {
        if (burstEffect) {
            burstEffect.SetActive(true);
        }        
        // The view is centred on this marker, attractors are cleared and the blowfish is pointed
        // at it before the overlay opens with this concept.
        metaverse.CenterOn(this.center, false);
        metaverse.HideAllAttractors();
        metaverse.SetBlowfishTarget(this.transform);
        overlay.ShowConcept(this);
    }
    
}
