/*
 * Deck asset that maps each card to a weight; SetDefaultWeights sets each weight that differs back
 * to the card's numberOfPossibleDraw.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "NewDeck", menuName = "VelreMex/Deck")]
public class Deck : ScriptableObject
{
    //List of the cards which will compose the deck
    public CardDeckDictionary cardsInDeck = new CardDeckDictionary();

    public void SetDefaultWeights()
    {
        // The keys are copied before the loop, so writing values inside it does not change the
        // collection being iterated.
        foreach (var card in cardsInDeck.Keys.ToList().Where(card => cardsInDeck[card] != card.numberOfPossibleDraw))
        {
            cardsInDeck[card] = card.numberOfPossibleDraw;
        }
    }
}
