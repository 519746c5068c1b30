using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public abstract class UIMapNode : UIMapEntity {
    public UIMapNode[] conditions;

    /// <summary>
    /// Node state that sets path colour, the hot node and the reveal chain.
    /// </summary>
    public abstract bool isUnlocked {
        get;
    }

    public abstract bool isActive {
        get;
    }

    public abstract bool alreadyActivated {
        get;
    }

    public float radius = 135;

    // refresh during the editor
    public virtual void Refresh() {
        // Toggling enabled runs the subclass's disable and enable handlers again.
        this.enabled = false;
        this.enabled = true;
    }

    /// <summary>
    /// Searches fork conditions recursively, so a puzzle past a fork still depends on the fork's
    /// conditions. A cycle of forks would not end.
    /// </summary>
    public bool hasCondition(UIMapNode node) {
        for (int i = 0; i < conditions.Length; i++) {
            if (conditions[i] == node) {
                return true;
            }
            // try sub-conditions (previous conditions)
            var innerGate = conditions[i] as UIMapNodeFork;
            if (innerGate && innerGate.hasCondition(node)) {
                return true;
            }
        }
        return false;
    }

    // every foreign node (gate or puzzle that is not me) has his path open or close
    public virtual bool isPathOpen(int cond) {
        // Every entry in conditions must be set, here and in the two checks below.
        return isActive && conditions[cond].isUnlocked;
    }

    protected bool allConditionsUnlocked {
        get {
            bool result = true;
            // True when conditions is empty.
            for (int i = 0; i < conditions.Length; i++) {
                result &= conditions[i].isUnlocked;
            }
            return result;
        }
    }

    protected bool oneConditionUnlocked {
        get {
            for (int i = 0; i < conditions.Length; i++) {
                if (conditions[i].isUnlocked) {
                    return true;
                }
            }
            return false;
        }
    }

    // test if the gate as been unlocked to display a pleasant animation
    public virtual IEnumerator animateUnlocked() {
        Refresh();
        yield break;
    }
}
