/*
 * A drop zone for cards. While a card is held over it, an outline shows, and releasing the left
 * button there destroys the held CardUI.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeleteCard : UICardOver
{
    public Image outline;

    public void RemoveCard(CardUI card)
    {
        if (card == null) return;
        Destroy(card);
    }

    public override void MouseEnter()
    {
        base.MouseEnter();
        if (DeckManager.instance.cardHeld != null) HoverFeedback(true);
    }

    public override void MouseExit()
    {
        base.MouseExit();
        HoverFeedback(false);
    }

    protected override void MouseOver()
    {
        // Runs every frame from the base Update, but only while the pointer is inside the zone.
        if (Input.GetMouseButtonUp(0))
        {
            var card = DeckManager.instance.cardHeld;
            if (card != null)
            {
                RemoveCard(card);
                HoverFeedback(false);
            }
        }
    }

    void HoverFeedback(bool state)
    {
        outline.enabled = state;
    }
}
