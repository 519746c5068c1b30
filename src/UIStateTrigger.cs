/*
 * Sets a named Animator parameter to a fixed value when the trigger chosen in UITriggerBase fires.
 * The Animator is found by GameObject name in Start.
 */
using UnityEngine;

public class UIStateTrigger : UITriggerBase
{
    public enum ParamType
    {
        Float,
        Integer,
        Boolean,
    }

    public string animatorName;
    public string parameter;
    public ParamType type;
    public float valueToSet;

    private Animator animator;

    /// <summary>
    /// If no object has that name, the lookup throws. An error is then logged and base.Start is
    /// skipped, so Start and ButtonClick triggers never fire.
    /// </summary>
    new protected void Start()
    {
        try
        {
            animator = GameObject.Find(animatorName).GetComponent<Animator>();
        }
        catch
        {
            Debug.LogError("Animator \"" + animatorName + "\" not found!");
            return;
        }

        base.Start();
    }

    protected override void DoPostEvent()
    {
        if (!interactable)
        {
            return;
        }

        if (animator == null)
        {
            return;
        }

        if (type == ParamType.Float)
        {
            animator.SetFloat(parameter, valueToSet);
        }
        else if (type == ParamType.Integer)
        {
            // valueToSet is cast to int here, so 2.7 becomes 2. For Boolean, any nonzero value
            // counts as true.
            animator.SetInteger(parameter, (int)valueToSet);
        }
        else if (type == ParamType.Boolean)
        {
            animator.SetBool(parameter, valueToSet != 0f);
        }
    }
}
