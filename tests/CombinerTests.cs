/*
 * Exercises a card's path from the hand through the combiner by driving the mouse, pointer
 * handlers and frames from the host. It covers the fan layout and hover, dragging with its slot
 * frames and affection particles, and the return when a card is dropped on nothing. It also covers
 * slots that accept only their kind and swap cards back to the hand, a complement slot that
 * appears only for verbs that need one, rule creation, taking a card back out of a slot, and
 * discarding.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A card in the hand, the combiner, discard and named cards.</summary>
public class CombinerTests : World
{
    /// <summary>
    /// Finds the first FMOD instance created for the event path, so First throws if none has been
    /// created yet.
    /// </summary>
    static FMOD.Studio.EventInstance Sound(string path) => FMODUnity.RuntimeManager.Instances.First(i => i.path == path);

    [Fact]
    public void AHandCardShowsFansHoversAndDragsBack()
    {
        StartLevel();
        var card = HandCard("Wolves");
        Assert.Equal("Wolves", card.cardNameField.text);
        // A noun card such as Wolves has the blank background and a clear icon, while the verb Eat
        // shows a coloured icon.
        Assert.Equal(Assets.blank, card.cardBackground.sprite);
        Assert.Equal(Color.clear, card.cardIcon.color);
        Assert.NotEqual(Color.clear, HandCard("Eat").cardIcon.color);

        int slot = card.transform.parent.GetSiblingIndex(), count = card.transform.parent.parent.childCount;
        // The fan angle is centred on the middle anchor. With five anchors, slot 0 gives angleDiff
        // * (0 + 0.5 - 2.5) * -1 = 2 * angleDiff, and the middle slot 2 gives 0.
        Assert.Equal(card.angleDiff * (slot + 0.5f - count / 2f) * -1, card.rotationTargetZ, 3);
        Assert.Equal(-card.positionTargetY, card.transform.localPosition.y, 3);

        // Hovering raises the card to y 100 and straightens it within 0.6 seconds, and leaving
        // lets it settle back.
        card.PointerEnterCard();
        Host.Run(0.6f);
        Assert.Equal(100, card.transform.localPosition.y, 2);
        Assert.Equal(Quaternion.identity, card.transform.localRotation);
        card.PointerExitCard();
        Host.Run(0.6f);

        var home = card.transform.position;
        Host.MousePosition = home;
        // The button must be down when ClickOnCard runs for the card to become cardHeld.
        Host.SetMouseButton(0, true);
        card.ClickOnCard();
        Assert.Equal(card, DeckManager.instance.cardHeld);
        float waitingFrame = CardCombiner.instance.subject.frameLeft.localPosition.x;
        Host.MousePosition = home + new Vector3(300, 200, 0);
        // Within 0.2 seconds the held card follows the mouse to within 0.01 units.
        Host.Run(0.2f);
        Assert.True((card.transform.position - (home + new Vector3(300, 200, 0))).magnitude < 0.01f, card.transform.position + " vs " + home);
        // Holding a noun animates the subject slot's frame away from its resting x, while the verb
        // slot's frame stays at -95.
        Assert.NotEqual(waitingFrame, CardCombiner.instance.subject.frameLeft.localPosition.x);
        Assert.Equal(-95, CardCombiner.instance.verb.frameLeft.localPosition.x, 2);
        var particles = PoolManager.Instance.GetComponentsInChildren<ParticleSystem>().Concat(All(eEntityType.wolf).SelectMany(w => w.GetComponentsInChildren<ParticleSystem>()));
        // Each wolf gets exactly one playing affection particle, counted over the pool and the
        // wolves' own children.
        Assert.Equal(All(eEntityType.wolf).Length, particles.Count(p => p.name.StartsWith("CardAffectionParticle") && p.isPlaying));

        // Releasing over no slot clears cardHeld at once and sends the card home, which it reaches
        // within 2 seconds while the wolves' particles stop.
        Host.SetMouseButton(0, false);
        Host.Step();
        Assert.Null(DeckManager.instance.cardHeld);
        Assert.True(card.isReturnPosition);
        Host.Run(2);
        Assert.False(card.isReturnPosition);
        Assert.True((card.transform.position - home).magnitude < 0.01f);
        Assert.DoesNotContain(All(eEntityType.wolf).SelectMany(w => w.GetComponentsInChildren<ParticleSystem>()), p => p.isPlaying && p.name.StartsWith("CardAffection"));
    }

    [Fact]
    public void ALimitedSubjectCardMarksItsTargetsWithPartialParticles()
    {
        StartLevel();
        // The picked card appears in the hand only after a frame. Grabbing it, as a limited
        // subject, marks every rabbit with a partial particle.
        DeckManager.instance.PickCard(Assets.subjectCards["A Rabbit"]);
        Host.Step();
        var card = HandCard("A Rabbit");
        Host.SetMouseButton(0, true);
        card.ClickOnCard();
        var rabbits = All(eEntityType.rabbit);
        Assert.Equal(rabbits.Length, rabbits.Count(r => r.GetComponentsInChildren<ParticleSystem>().Any(p => p.name.StartsWith("CardAffectionPartialParticle"))));
        Host.SetMouseButton(0, false);
        Host.Step();
    }

    [Fact]
    public void SlotsTakeTheirKindAndCreateMakesTheRule()
    {
        StartLevel();
        var combiner = CardCombiner.instance;
        // A verb dropped on the subject slot and a noun dropped on the verb slot are both refused,
        // leaving the slots empty.
        Drag(HandCard("Eat"), combiner.subject);
        Assert.Null(combiner.subject.card);
        Drag(HandCard("Wolves"), combiner.verb);
        Assert.Null(combiner.verb.card);

        Drag(HandCard("Wolves"), combiner.subject);
        Assert.Equal("Wolves", combiner.subject.card.cardName);
        Assert.Equal("Wolves", combiner.subject.cardNameText.text);
        Assert.DoesNotContain(Hand(), c => c.card.cardName == "Wolves");
        // Dropping Humans on the filled subject slot replaces Wolves, which goes back to the hand.
        Drag(HandCard("Humans"), combiner.subject);
        Assert.Equal("Humans", combiner.subject.card.cardName);
        Assert.Contains(Hand(), c => c.card.cardName == "Wolves");
        Assert.False(combiner.createButton.activeSelf);

        // CanWalk needs no complement, so the create button appears at once.
        Drag(HandCard("CanWalk"), combiner.verb);
        Assert.False(combiner.complement.gameObject.activeSelf);
        Assert.True(combiner.createButton.activeSelf);
        // Eat needs a complement: its slot shows, the button hides until Rabbits fills it, and the
        // replaced CanWalk returns to the hand.
        Drag(HandCard("Eat"), combiner.verb);
        Assert.True(combiner.complement.gameObject.activeSelf);
        Assert.False(combiner.createButton.activeSelf);
        Assert.Contains(Hand(), c => c.card.cardName == "CanWalk");
        Drag(HandCard("Rabbits"), combiner.complement);
        Assert.True(combiner.createButton.activeSelf);

        var deck = DeckManager.instance;
        int handSubjects = deck.subjectCardsInHand.Count;
        // CreateRule builds the rule name from the three slots in order and empties them. After a
        // frame the subject count in hand is back where it was, so the used cards have been
        // replaced.
        combiner.CreateRule();
        Host.Step();
        Assert.Equal("Humans Eat Rabbits", RulesManager.instance.currentRules.Single().ruleName);
        Assert.Null(combiner.subject.card);
        Assert.Null(combiner.verb.card);
        Assert.Null(combiner.complement.card);
        Assert.Equal(handSubjects, deck.subjectCardsInHand.Count);
        Assert.False(combiner.createButton.activeSelf);
    }

    [Fact]
    public void AReleaseWithEmptyHandsGivesTheSlotCardBack()
    {
        StartLevel();
        var slot = CardCombiner.instance.subject;
        Drag(HandCard("Wolves"), slot);
        var click = Sound("event:/UI/Click");
        int clicks = click.startCount;
        // Hovering a filled slot shows the cancel feedback.
        slot.MouseEnter();
        Assert.True(slot.cancelCardFb.enabled);
        // A press and release with no card held takes the slot's card back to the hand and starts
        // the click sound exactly once.
        Host.SetMouseButton(0, true);
        Host.Step();
        Host.SetMouseButton(0, false);
        Host.Step();
        Assert.Null(slot.card);
        Assert.Contains(Hand(), c => c.card.cardName == "Wolves");
        Assert.Equal(clicks + 1, click.startCount);
    }

    [Fact]
    public void DiscardDestroysTheHeldCardAndItsSlot()
    {
        StartLevel();
        var delete = Find<DeleteCard>();
        // With no card held, hovering the discard zone shows no outline.
        delete.MouseEnter();
        Assert.False(delete.outline.enabled);
        delete.MouseExit();
        var card = HandCard("Fear");
        var anchor = card.transform.parent.gameObject;
        int count = Hand().Length;
        Host.SetMouseButton(0, true);
        card.ClickOnCard();
        Host.Step();
        // While Fear is held the outline shows. Releasing over the zone, then two frames, destroys
        // the card's anchor, which Unity's Object bool check sees as false, shortens the hand by
        // one and clears the outline.
        delete.MouseEnter();
        Assert.True(delete.outline.enabled);
        Host.SetMouseButton(0, false);
        Host.Step(2);
        Assert.False(anchor);
        Assert.Equal(count - 1, Hand().Length);
        Assert.False(delete.outline.enabled);
    }
}
