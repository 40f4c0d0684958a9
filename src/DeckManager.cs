using System;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;
using System.Linq;
using UnityEngine.UI;

/// <summary>
/// Cards are drawn in two ways. FillHand takes them from shuffled piles, and PickNewCard draws them
/// weighted by the merged dictionary values.
/// </summary>
public class DeckManager : MonoBehaviour
{
    public static DeckManager instance;

    public bool enableSandboxDraw = false;
    public Deck[] decks;
    /// <summary>
    /// The GameObject which will be instantiated containing the components for the card GUI
    /// </summary>
    public GameObject uiCardPrefab;
    public GameObject cardHand;
    public CardUI cardHeld;

    private CardDeckDictionary cardsInDeck;
    [HideInInspector] public List<SubjectCard> subjectCardsInDeck;
    [HideInInspector] public List<VerbCard> verbCardsInDeck;

    [HideInInspector] public List<SubjectCard> subjectCardsInHand;
    [HideInInspector] public List<VerbCard> verbCardsInHand;

    private void Awake()
    {
        instance = this;
        BuildDeck();
    }

    private void Start()
    {
        // The hands are reset in every Start, which discards any serialized contents.
        subjectCardsInHand = new List<SubjectCard>();
        verbCardsInHand = new List<VerbCard>();

        if (enableSandboxDraw)
        {
            FillHand();
        }
    }

    public void BuildDeck()
    {
        CardDeckDictionary dictionary = new CardDeckDictionary();

        foreach (var deck in decks)
        {
            // Merge deck with empty dictionary (Because we don't want to modify the decks)
            dictionary.CopyFrom(deck.cardsInDeck);
        }

        // Lazy way out, since we don't have a lot of time left
        cardsInDeck = dictionary;

        GetSubjectsCardInDeck();
        GetVerbsCardInDeck();
    }

    /// <summary>
    /// Each subject card is added numberOfPossibleDraw times, minus the copies already in hand, and
    /// the pile is then shuffled. For example, 3 draws with 1 already in hand adds 2 copies. A
    /// count of zero or less adds none.
    /// </summary>
    private void GetSubjectsCardInDeck()
    {
        subjectCardsInDeck = new List<SubjectCard>();

        foreach (Card card in cardsInDeck.Keys)
        {
            SubjectCard subjectCard = card as SubjectCard;

            if (subjectCard)
            {
                int numberOfDraw = card.numberOfPossibleDraw;

                int numberOfThisCardInHand = 0;

                for (int i = 0; i < subjectCardsInHand.Count; i++)
                {
                    if (subjectCardsInHand[i].cardName == card.cardName)
                    {
                        numberOfThisCardInHand++;
                    }
                }

                numberOfDraw -= numberOfThisCardInHand;

                for (int i = 0; i < numberOfDraw; i++)
                {
                    subjectCardsInDeck.Add(subjectCard);
                }
            }
        }

        subjectCardsInDeck.Shuffle();
    }

    private void GetVerbsCardInDeck()
    {
        // Each verb card is added numberOfPossibleDraw times, minus the copies already in hand, and
        // the pile is then shuffled.
        verbCardsInDeck = new List<VerbCard>();

        foreach (Card card in cardsInDeck.Keys)
        {
            VerbCard verbCard = card as VerbCard;

            if (verbCard)
            {
                int numberOfDraw = card.numberOfPossibleDraw;

                int numberOfThisCardInHand = 0;

                for (int i = 0; i < verbCardsInHand.Count; i++)
                {
                    if (verbCardsInHand[i].cardName == card.cardName)
                    {
                        numberOfThisCardInHand++;
                    }
                }

                numberOfDraw -= numberOfThisCardInHand;

                for (int i = 0; i < numberOfDraw; i++)
                {
                    verbCardsInDeck.Add(verbCard);
                }
            }
        }

        verbCardsInDeck.Shuffle();
    }

    /// <summary>
    /// Matches by cardName because the UI holds Instantiate'd copies rather than the assets. Only
    /// the first matching hand entry is removed.
    /// </summary>
    public void RemoveCardInHand(Card card)
    {
        SubjectCard subjectCard = card as SubjectCard;

        if (subjectCard)
        {
            for (int i = 0; i < subjectCardsInHand.Count; i++)
            {
                if (subjectCardsInHand[i].cardName == card.cardName)
                {
                    subjectCardsInHand.RemoveAt(i);
                    return;
                }
            }
        }

        VerbCard verbCard = card as VerbCard;

        if (verbCard)
        {
            for (int i = 0; i < verbCardsInHand.Count; i++)
            {
                if (verbCardsInHand[i].cardName == card.cardName)
                {
                    verbCardsInHand.RemoveAt(i);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// Draws from the front of each pile until both hand sizes are reached, rebuilding a pile when
    /// it runs empty. If a rebuilt pile is still empty, indexing at 0 throws.
    /// </summary>
    public void FillHand()
    {
        while (subjectCardsInHand.Count < GameManager.Instance.globalParameter.NounHandSize)
        {
            if (subjectCardsInDeck.Count == 0)
            {
                GetSubjectsCardInDeck();
            }

            subjectCardsInHand.Add(subjectCardsInDeck[0]);
            subjectCardsInDeck.RemoveAt(0);
            
            // Every card added to a hand list also gets its own UI card.
            PickCard(subjectCardsInHand[subjectCardsInHand.Count - 1]);
        }

        while (verbCardsInHand.Count < GameManager.Instance.globalParameter.VerbHandSize)
        {
            if (verbCardsInDeck.Count == 0)
            {
                GetVerbsCardInDeck();
            }

            verbCardsInHand.Add(verbCardsInDeck[0]);
            verbCardsInDeck.RemoveAt(0);
            
            PickCard(verbCardsInHand[verbCardsInHand.Count - 1]);
        }
    }

    /// <summary>
    /// Picks a card based on the disctionary and the value associated and create the
    /// game object for the GUI
    /// </summary>
    public void PickNewCard()
    {

        //Get the sum of all weight
        double weightSum = cardsInDeck.Sum(keyValuePair => keyValuePair.Value);

        //Get a ramdom value between 0 and the weightSum
        double weight = UnityEngine.Random.Range(0, (float)weightSum);

        // Random.Range with float bounds can return the sum itself, and the <= test lets the last
        // card catch that case. An empty dictionary leaves cardPicked null.
        Card cardPicked = null;

        //Go through the whole dictionnary to get the card corresponding to the weight
        //E.g. the weigth is 10, and we have three cards in the dictionnary, one with 0.5, the other with 4, and the third with 5.6
        //The goal is to test 1st card, and if the value is lower than the weight, add the weight of the second card to the first one,
        // and compare to the weight. If it's lower, keep it, else add the value of the third card and return it
        float currentValue = 0;

        // The dictionary's iteration order decides which card owns each slice of the weight range.
        foreach (KeyValuePair<Card, float> keyValuePair in cardsInDeck)
        {
            currentValue += keyValuePair.Value;

            if (weight <= currentValue)
            {
                cardPicked = keyValuePair.Key;
                break;
            }
        }

        //If the card is still null, then there's a problem in the dictionnary and we cannot pick a good card value
        if (cardPicked == null)
            throw new NullReferenceException("Couldn't pick a card!");

        Debug.Log(cardPicked.cardName);
        PickCard(cardPicked);
    }

    /// <summary>
    /// The UI gets a clone of the asset, so changes to the card at runtime leave the
    /// ScriptableObject untouched.
    /// </summary>
    public void PickCard(Card newCard)
    {
        GameObject tempCard = Instantiate(uiCardPrefab, Vector3.zero, Quaternion.identity, cardHand.transform);
        tempCard.GetComponentInChildren<CardUI>().card = Instantiate(newCard);
        SoundManager.instance.CardPicked();
    }
    /// <summary>
    /// Same as PickCard above, but returns the created CardUI to the caller.
    /// </summary>
    public CardUI PickCard(Card newCard, bool toReturn)
    {
        GameObject tempCard = Instantiate(uiCardPrefab, Vector3.zero, Quaternion.identity, cardHand.transform);
        CardUI tempCardUI = tempCard.GetComponentInChildren<CardUI>();
        tempCardUI.card = Instantiate(newCard);
        SoundManager.instance.CardPicked();
        return tempCardUI;
    }

    public void EmptyHand()
    {
        // Destroy is deferred to the end of the frame, so destroying children while iterating them
        // works. Only the UI is cleared; the hand lists are left as they are.
        foreach (Transform child in cardHand.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
