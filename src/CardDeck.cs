using System.Collections.Generic;
using ArrayExtensions;

[System.Serializable]
public class CardDeck<T> where T : ICard
{
    protected T[] deck;             // pool of cards in the deck
    protected int cardToDrawNext;   // pointer to the deck
    [System.NonSerialized]
    protected T[] definition;       // stored for re-builds
    public bool shuffle = true;     // shuffle when filling deck

    public CardDeck() { }

    public CardDeck( List<T> definition ){ Build( definition ); }
    public CardDeck(T[] definition) { Build(definition); }

    /// <summary>
    /// Count of cards in the deck.
    /// </summary>
    public int cardCount
    {
        get
        {
            return deck.Length;
        }
    }

    /// <summary>
    /// Rebuild the card deck with all cards included in the definition.
    /// </summary>
    public void Build( List<T> definition, bool shuffled = true ){
        Build( definition.ToArray(), shuffled );
    }

    /// <summary>
    /// Rebuild the card deck with all cards included in the definition.
    /// </summary>
    public void Build( T[] definition, bool shuffled = true )
    {
        shuffle = shuffled;

        // A null definition keeps the current cards and only reshuffles and rewinds, so Draw can
        // refill from the stored definition.
        if( definition == null )
        {
            if( deck != null )
                Shuffle();

            return;
        }

        // Each definition entry appears countCards times. A total of zero leaves an empty deck,
        // and the next Draw would index out of range.
        int totalCards = 0;
        for ( int d = 0; d < definition.Length; d++)
            totalCards += definition[d].countCards;

        // resize the deck
        System.Array.Resize(ref deck, totalCards);

        // now populate the deck
        int startAt = 0;
        for (int d = 0; d < definition.Length; d++)
        {
            T definitionItem = definition[d];
            int next = startAt + definitionItem.countCards;
            for (int c = startAt; c < next; c++)
                deck[c] = definitionItem;
            startAt = next;
        }

        // store for rebuilds
        this.definition = definition;

        // and finally we should shuffle
        Shuffle();
    }

    /// <summary>
    /// Will build the specific definition after the next empty.
    /// </summary>
    public void DefineNextBuild( T[] definition, bool shuffled = true )
    {
        shuffle = shuffled;
        // This takes effect only when Draw empties the deck and calls Build with the stored
        // definition.
        this.definition = definition;
    }

    /// <summary>
    /// Draws a card from the top of the deck.
    /// </summary>
    public T Draw()
    {
        // A deck that was never built yields default(T) instead of throwing.
        if( deck == null )
            return default(T);

        // first grab the item
        T result = deck[ cardToDrawNext++ ];

        // check if empty
        if( cardToDrawNext >= deck.Length )
            Build( definition, shuffle );

        return result;
    }

    /// <summary>
    /// Re-shuffles the items in the deck but does not rebuild empty cards.
    /// </summary>
    public void Shuffle(){
        // Shuffling is skipped when shuffle is false, but the draw position is always reset.
        if( shuffle && deck != null )
            deck.Shuffle();

        // restart at position zero
        cardToDrawNext = 0;
    }
}
