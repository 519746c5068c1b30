/*
 * Shows one sprite per combination of unlocked conditions, where bit i of the stage index is set
 * when condition i is unlocked. With two conditions and only the first unlocked the stage is 1,
 * and with both unlocked it is 3. The displayed stage is read back from the current sprite, so
 * path openness and isUnlocked follow what is on screen, and the last stage counts as unlocked. A
 * mask past the sprite count gives -1, and Refresh then leaves the sprite as it is.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ArrayExtensions;

[ExecuteInEditMode]
[RequireComponent(typeof(Image))]
[DisallowMultipleComponent]
public class UIMapNodeFork : UIMapNode {
    public Sprite[] visualStages;
    protected Image image;

    public override bool isUnlocked {
        get {
            return this.stageDisplayed == (this.visualStages.Length-1);
        }
    }

    public override bool isActive {
        get {
            return false;
        }
    }

    public override bool alreadyActivated {
        get {
            return this.stageDisplayed == this.stageDesired;
        }
    }

    public override bool isPathOpen(int cond) {
        return (this.stageDisplayed & (1 << cond)) != 0;
    }

    private void Awake() {
        image = GetComponent<Image>();
    }

    private void Start() {
        Refresh();
    }

    public override void Refresh() {
        var desired = this.stageDesired;
        if (desired < 0 || desired >= this.visualStages.Length) return;
        if (this.stageDisplayed != desired) {
            image.sprite = this.visualStages[desired];
        }
    }

    public override IEnumerator animateUnlocked() {
        Refresh();
        if (this.stageDisplayed == (this.visualStages.Length-1)) {
            yield return metaverse.StartCoroutine(metaverse.activateDependentNodes(this.container, this, 0.5f));
        }
    }

    protected int stageDisplayed {
        get {
            return this.visualStages.FindFrom(this.image.sprite);
        }
    }

    protected int stageDesired {
        get {
            // In edit mode the first sprite is used, and an unlocked profile jumps straight to the
            // last.
            if (!Application.isPlaying) return 0;
            if (Profile.current.isUnlocked) return this.visualStages.Length - 1;
            int unlockedMask = 0;
            for (int i = 0; i < this.conditions.Length; i++) {
                unlockedMask |= this.conditions[i].isUnlocked ? 1 << i : 0;
            }
            if (unlockedMask >= this.visualStages.Length) return -1;
            return unlockedMask;
        }
    }
}
