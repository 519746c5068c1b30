/*
 * Exposes a single read-only card count to implementing types.
 */
using UnityEngine;
public interface ICard {
    int countCards{ get; }
}
