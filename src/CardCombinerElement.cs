/*
 * One slot of the card combiner, driven by mouse events on the UI. Releasing the mouse over the
 * slot while a card is held moves that card's data into the slot, destroys the dragged UI object,
 * and binds the label to the card's name. Clicking a filled slot with nothing held sends the card
 * back to the hand. Every change asks CardCombiner to recheck the combination. Two frame pieces
 * are tweened: they pulse while a card is awaited, close in when filled, and open out when empty.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardCombinerElement : UICardOver
{
    /// <summary>
    /// Null means the slot is empty, and the other checks here rely on that.
    /// </summary>
    public Card card;
    public bool isVerb;

    public Image outline;
    public Image cancelCardFb;
    public GameObject combinerBackgroundObject;
    public GameObject cardObject;
    public TextMeshProUGUI cardNameText;

    public Transform frameLeft;
    public Transform frameRight;

    string defaultText;

    void Start()
    {

    }

    public void SetCard(CardUI newCardUI)
    {
        // A verb slot refuses subject cards and any other slot refuses verb cards. Either cast
        // succeeding means the card is of the wrong kind, and the drop is ignored.
        if (isVerb && newCardUI.card as SubjectCard || !isVerb && newCardUI.card as VerbCard)
        {
            return;
        }

        // The new card is saved before the old one is cleared. RemoveCurrentCard(false) returns
        // the previous card to the hand without a recheck, so CheckCombination runs only once,
        // with the new card in place.
        Card saveNewCard = newCardUI.card;

        newCardUI.RemoveParticle();
        RemoveCurrentCard(false);
        card = saveNewCard;
        Destroy(newCardUI.gameObject);

        CardCombiner.instance.CheckCombination();

        UpdateName();
        // Must be matched by the unsubscribe in RemoveCurrentCard, or a card that left the slot
        // would keep rewriting this label.
        card.nameUpdate += UpdateName;
        cardObject.SetActive(true);
        combinerBackgroundObject.SetActive(false);

        SoundManager.instance.CardDropped();
        CardCombiner.instance.DisableWaitingCardTweenCombiners();

        // Killing first stops a running waiting loop. The frames then settle at ±80. The true flag
        // makes the tweens ignore Time.timeScale, so they still move while the game is paused.
        frameLeft.DOKill();
        frameRight.DOKill();
        frameLeft.DOLocalMoveX(-80, 0.4f).SetUpdate(UpdateType.Late, true);
        frameRight.DOLocalMoveX(80, 0.4f).SetUpdate(UpdateType.Late, true);
    }
    public void ActiveWaitingCardTween()
    {
        if (card != null) return;
        frameLeft.DOKill();
        frameRight.DOKill();
        // Infinite yoyo loop, swinging each frame piece between its current position and ±90 until
        // killed.
        frameLeft.DOLocalMoveX(-90, 0.4f).SetLoops(-1, LoopType.Yoyo).SetUpdate(UpdateType.Late, true);
        frameRight.DOLocalMoveX(90, 0.4f).SetLoops(-1, LoopType.Yoyo).SetUpdate(UpdateType.Late, true);
    }

    public void DisableWaitingCardTween()
    {
        if (card != null) return;
        frameLeft.DOKill();
        frameRight.DOKill();
        // Empty slots open the frames to ±95. Filled slots return early and keep their closed ±80
        // position.
        frameLeft.DOLocalMoveX(-95, 0.3f).SetUpdate(UpdateType.Late, true);
        frameRight.DOLocalMoveX(95, 0.3f).SetUpdate(UpdateType.Late, true);
    }

    public void RemoveCurrentCard(bool checkCombination = true, bool returnCard = true)
    {
        // An empty slot does nothing, and no recheck runs.
        if (card == null) return;

        if (returnCard)
        {
            DeckManager.instance.PickCard(card, true);
        }

        card.nameUpdate -= UpdateName;
        cardObject.SetActive(false);
        combinerBackgroundObject.SetActive(true);
        card = null;

        if (checkCombination)
        {
            CardCombiner.instance.CheckCombination();
        }
    }

    public override void MouseEnter()
    {
        base.MouseEnter();

        CardUI holdedCard = DeckManager.instance.cardHeld;

        if (holdedCard != null)
        {
            // Compares exact runtime types, so the outline lights only for cards whose type is
            // exactly VerbCard or SubjectCard.
            if (isVerb && holdedCard.card.GetType() == typeof(VerbCard) || !isVerb && holdedCard.card.GetType() == typeof(SubjectCard))
            {
                HoverFeedback(true);
            }
        }
        else
        {
            if (card != null)
            {
                // With nothing held, a filled slot shows that a click here will remove its card.
                CancelFeedback(true);
            }
        }
    }

    public override void MouseExit()
    {
        base.MouseExit();
        HoverFeedback(false);
        CancelFeedback(false);
    }

    protected override void MouseOver()
    {
        // A drop is detected as a mouse release while the cursor is over this slot.
        if (Input.GetMouseButtonUp(0))
        {
            CardUI holdedCard = DeckManager.instance.cardHeld;

            if (holdedCard != null)
            {
                SetCard(holdedCard);
                HoverFeedback(false);
                // The slot is now filled and the cursor is still over it, so the remove hint is
                // shown at once.
                CancelFeedback(true);
                return;
            }
            else if (card != null)
            {
                RemoveCurrentCard();
                CancelFeedback(false);
                SoundManager.instance.Click();
                // Runs after card is cleared, so the early return does not fire and the frames
                // open out.
                DisableWaitingCardTween();
            }
        }
    }

    void HoverFeedback(bool state)
    {
        outline.enabled = state;
    }

    void CancelFeedback(bool state)
    {
        cancelCardFb.enabled = state;
    }

    private void UpdateName()
    {
        cardNameText.text = card.cardName;
    }
}
