/*
 * Shows one toolbox tool as an icon with a shadow. refreshIcon picks one of three visual sets: cut
 * edge, wild or mix color. It derives a tint from the tool's palette color, the hot amount and
 * alpha, then writes sprite and color to SpriteRenderer targets when they are set, or otherwise to
 * UI Images. setScale and setShift give every child transform one shared scale or offset.
 * ExecuteInEditMode lets it run in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ToolboxIcon : MonoBehaviour
{
    [System.Serializable]
    public class Visual
    {
        public Sprite icon;
        public Sprite shadow;
        public Color color;
    }

    [Header("Selectors")]
    public ColorSet             colorset;
    public Toolbox.Tool         tool;
    [Range(0f, 1f)]
    public float                hot;

    [Header("Tool Type Visuals")]
    public Visual               mixColor;
    public Visual               cutEdge;
    public Visual               wild;

    public Image                icon;
    public Image                shadow;
    public SpriteRenderer       iconSprite;
    public SpriteRenderer       shadowSprite;

	public void refreshIcon ()
    {
        if (tool == null)
            return;

        bool isWild = tool.color == Foam.Cell.Color.wild;
        // DeleteEdge takes precedence, so a wild color only matters for mix tools.
        Visual visual = (tool.type == Toolbox.Tool.Type.DeleteEdge) ?         cutEdge :         (isWild) ? wild : mixColor;

        Color col = visual.color;

        // Mix colors take the palette color, made opaque. For the enhanced color, hot 0.5
        // multiplies by a color halfway between white and enhanceMultiplier. Cut-edge tools
        // instead darken toward 0.7 gray, reaching 0.7 RGB at hot 1.
        if (tool.type == Toolbox.Tool.Type.MixColor && !isWild)
        {
            col = colorset.colors[(int)tool.color];
            col.a = 1f;
            if (tool.color == colorset.enhanceOnHot && hot > 0f)
                col *= Color.LerpUnclamped(Color.white, colorset.enhanceMultiplier, hot);
        }
        else if (tool.type == Toolbox.Tool.Type.DeleteEdge && hot > 0f)
            col *= Color.LerpUnclamped(Color.white, new Color(0.7f, 0.7f, 0.7f, 1f), hot);

        // The component alpha scales the tint's alpha, and the shadow uses it directly as its own
        // alpha.
        col.a *= alpha;

        setIcon(visual.icon, col);
        setShadow(visual.shadow, alpha);
    }

    void setIcon(Sprite sp, Color col)
    {
        // When a SpriteRenderer is assigned it wins over the UI Image, so only one of the two is
        // updated.
        if (iconSprite)
        {
            iconSprite.sprite = sp;
            iconSprite.color = col;
        }
        else if (icon)
        {
            icon.sprite = sp;
            icon.color = col;
        }
    }

    void setShadow(Sprite sp, float alpha)
    {
        if (shadowSprite)
        {
            shadowSprite.sprite = sp;
            // Only the shadow's alpha changes; its existing RGB tint is kept.
            shadowSprite.color = shadowSprite.color.SetAlpha(alpha);
        }
        else if (shadow)
        {
            shadow.sprite = sp;
            shadow.color = shadow.color.SetAlpha(alpha);
        }
    }

    public void setScale(float scale)
    {
        Vector3 vScale = new Vector3(scale, scale, scale);
        Transform xfm = transform;
        for (int i = 0; i < xfm.childCount; ++i)
        {
            Transform xfmChild = xfm.GetChild(i);
            // Writes only when the scale differs from the child's current scale.
            if (vScale != xfmChild.localScale)
                xfmChild.localScale = vScale;
        }
    }

    public void setShift(Vector2 shift)
    {
        Transform xfm = transform;
        for (int i = 0; i < xfm.childCount; ++i)
        {
            Transform xfmChild = xfm.GetChild(i);
            // Compares only x and y, and the assignment sets z to 0.
            if (shift != (Vector2)xfmChild.localPosition)
                xfmChild.localPosition = shift;
        }
    }

    [Range(0f, 1f)]
    public float alpha = 1f;
}
