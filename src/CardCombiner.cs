/*
 * Holds the three card slots (subject, verb, complement) and decides when their contents form a
 * rule. Each slot calls CheckCombination through the static instance after it gains or loses a
 * card. CheckCombination shows or hides the complement slot based on the verb, and toggles the
 * create button. CreateRule takes the slotted cards out of the hand, optionally refills it, and
 * hands them to RulesManager. It then empties the slots without returning the cards.
 */
using UnityEngine;

public class CardCombiner : MonoBehaviour
{
    public CardCombinerElement subject;
    public CardCombinerElement verb;
    public CardCombinerElement complement;

    public GameObject createButton;

    public static CardCombiner instance;
    private void Awake()
    {
        instance = this;
        createButton.SetActive(false);
    }

    public void CheckCombination()
    {
        bool hasSubject = subject.card != null;
        bool hasVerb = verb.card != null;
        bool hasComplement = complement.card != null;

        if (hasVerb)
        {
            // The verb slot's card is read as a VerbCard. When that verb takes no complement, a
            // card already sitting in the complement slot is sent back to the hand.
            bool requiresComplement = (verb.card as VerbCard).verb.requiresComplement;

            if (!requiresComplement && hasComplement)
            {
                // This re-enters CheckCombination, which now sees an empty complement. The stale
                // hasComplement here does no harm, because the no-complement branch below ignores
                // it.
                complement.RemoveCurrentCard();
            }
            ShowComplementSlot(requiresComplement);

            // Example: subject plus a verb that requires a complement, with no complement yet,
            // fails both tests, so the button stays hidden.
            if ((hasSubject && requiresComplement && hasComplement) || (hasSubject && !requiresComplement))
            {
                ShowCreateButton(true);
                return;
            }
        }
        else
        {
            // With no verb chosen, the complement slot stays visible so a card can be placed there
            // early.
            ShowComplementSlot(true);
        }

        ShowCreateButton(false);
    }

    public void ShowCreateButton(bool state)
    {
        createButton.SetActive(state);
    }

    void ShowComplementSlot(bool state)
    {
        complement.gameObject.SetActive(state);
    }

    public void CreateRule()
    {
        DeckManager.instance.RemoveCardInHand(subject.card);
        // The complement may be empty when the verb takes none.
        DeckManager.instance.RemoveCardInHand(complement.card);
        DeckManager.instance.RemoveCardInHand(verb.card);

        if (DeckManager.instance.enableSandboxDraw)
        {
            DeckManager.instance.FillHand();
        }

        SubjectCard complementCard = complement.card != null ? complement.card as SubjectCard : null;
        RulesManager.instance.CreateRule(subject.card as SubjectCard, verb.card as VerbCard, complementCard);

        // The cards now belong to the new rule, so they are not returned to the hand. Each removal
        // still rechecks the combination, which hides the button once the subject is gone.
        subject.RemoveCurrentCard(true, false);
        verb.RemoveCurrentCard(true, false);
        complement.RemoveCurrentCard(true, false);

        DisableWaitingCardTweenCombiners();
    }

    public void ActiveWaitingCardTweenCombiners(bool isVerb)
    {
        if (isVerb)
        {
            verb.ActiveWaitingCardTween();
        }
        else
        {
            subject.ActiveWaitingCardTween();
            complement.ActiveWaitingCardTween();
        }
    }

    public void DisableWaitingCardTweenCombiners()
    {
        verb.DisableWaitingCardTween();
        subject.DisableWaitingCardTween();
        complement.DisableWaitingCardTween();
    }
}
