/*
 * Holds the serializable data used to set up a level: bubble circles, color cards in a deck,
 * marker prefabs and placed hints. MarkerSeed and HintSeed have copy constructors that copy every
 * field.
 */
using UnityEngine;
using System;

[System.Serializable]
public class BubbleSeed {
    public Vector2 center;
    public float radius;
    public Foam.Cell.Color color;

    [System.NonSerialized]
    [HideInInspector]
    public Foam.Cell cell;
    
    public BubbleSeed(Vector2 center, float radius, Foam.Cell.Color color = Foam.Cell.Color.clear) {
        this.center = center;
        this.radius = radius;
        this.color = color;
    }
    
    /// <summary>
    /// Uses squared distance, and the edge counts as inside: with center (0,0) and radius 2, the
    /// point (2,0) gives 4 ≤ 4.
    /// </summary>
    public bool isInside(Vector2 point) {
        return Vector2.SqrMagnitude(point - center) <= radius*radius;
    }
}

[System.Serializable]
public struct ColorCard : ICard {
    public int cards;
    public Foam.Cell.Color color;
    public Foam.Cell.Content content;

    public ColorCard(
            Foam.Cell.Color color,
            int cards,
            Foam.Cell.Content content = Foam.Cell.Content.Empty) {
        this.color = color;
        this.cards = cards;
        this.content = content;
    }

    /// <summary>
    /// Exposes the card count through the ICard interface.
    /// </summary>
    public int countCards { get { return cards; } }

    [System.Serializable]
    public class Deck {
        public ColorCard[] definition;
        public bool shuffled = true;
    }
}

[System.Serializable]
public class MarkerSeed {
    public Vector2 origin;
    public GameObject prefab;
    public float scale = 1f;

    /// <summary>
    /// The parameterless form still gives a scale of 1.
    /// </summary>
    public MarkerSeed() {
        scale = 1f;
    }

    public MarkerSeed(Vector2 origin, GameObject prefab, float scale=1f) {
        this.origin = origin;
        this.prefab = prefab;
        this.scale = scale;
    }

    public MarkerSeed(MarkerSeed clone) {
        this.origin = clone.origin;
        this.prefab = clone.prefab;
        this.scale = clone.scale;
    }
}

[System.Serializable]
public class HintSeed {
    public Vector2 origin;
    public Toolbox.Tool.Type tool;

    public float angle;
    public Foam.Cell.Color color;

    /// <summary>
    /// angle and color keep their default values.
    /// </summary>
    public HintSeed(Vector2 origin, Toolbox.Tool.Type tool) {
        this.origin = origin;
        this.tool = tool;
    }

    public HintSeed(HintSeed clone) {
        this.origin = clone.origin;
        this.tool = clone.tool;
        this.angle = clone.angle;
        this.color = clone.color;
    }
}
