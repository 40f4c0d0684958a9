/*
 * Drives the game through the host's frame loop and checks the card-game rules from the managers'
 * singletons. The objective banner pauses time and is then followed by live counts. A met
 * objective locks its rule and hands out reward cards. A maximal bound is checked as well as a
 * minimal one. The hand refills from piles that are rebuilt without the copies already held, and
 * draws follow the deck's weights. Each case starts through Host.Boot or StartLevel and then
 * steps, runs or places entities before it reads the UI texts and the deck lists.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Objectives, the hand, cards, the combiner, discard and named cards.</summary>
public class CardTests : World
{
    [Fact]
    public void ObjectivesAreAnnouncedCountedAndFollowed()
    {
        Host.Boot(2);
        var objectives = ObjectiveManager.Instance;
        // The first objective is announced by a banner during which timeScale is 0, showing the
        // objective's name and the step count 1/3.
        Assert.True(Host.RunUntil(() => objectives.isOnNextObjectiveDisplay, 10));
        Assert.Equal(0, Time.timeScale);
        Assert.Equal("Raise the pack", objectives.nextObjectiveNameTMP.text);
        Assert.Equal("1/3", objectives.nextObjectiveCountTMP.text);
        // Time stays paused 3.3 seconds into the banner and is back to 1 by 3.6, so the
        // announcement ends between those two marks and hides its group.
        Host.Run(3.3f);
        Assert.Equal(0, Time.timeScale);
        Host.Run(0.3f);
        Assert.Equal(1, Time.timeScale);
        Assert.False(objectives.nextObjectiveGroup.gameObject.activeSelf);
        Assert.Equal("Raise the pack! Wolves: 2 of 4", objectives.UIObjectiveText.text);

        // A third wolf moves the count from 2 of 4 to 3 of 4 but leaves the step at 1/3.
        Place("Wolf", 0, -8);
        Assert.Equal("Raise the pack! Wolves: 3 of 4", objectives.UIObjectiveText.text);
        Assert.Equal("1/3", objectives.UIObjectiveStep.text);
        int music = SoundManager.instance.musicState;
        // The rule is made before the fourth wolf, so meeting the objective is what locks it
        // (checked after the next frame).
        var rule = CreateRule("Wolves", VerbCard.VerbList.CanTalk);
        Place("Wolf", 1, -8);
        Assert.Equal(1, objectives.currentStep);
        // Meeting the objective raises the music state by 2, and the next announcement pauses time
        // again.
        Assert.Equal(music + 2, SoundManager.instance.musicState);
        Assert.Equal(0, Time.timeScale);
        Host.Step();
        Assert.True(RulesManager.instance.rulesParentUI.GetComponentsInChildren<RuleUI>().Single().isRuleLocked);
        // After the step the hand holds exactly two cards, the reward "Love" and one whose name
        // ends with a second line "the human".
        Assert.Equal(2, Hand().Length);
        Assert.Contains(Hand(), c => c.card.cardName == "Love");
        Assert.Contains(Hand(), c => c.card.cardName.EndsWith("\nthe human"));
        Assert.Equal("Plant the forest! Trees: 6 of 8", objectives.UIObjectiveText.text);

        // An objective met during the announcement still gives the time back after it.
        Place("Tree", 0, 0);
        // The forest count was 6 of 8, so these two trees reach 8 and move to step 2 while the
        // banner is still up.
        Place("Tree", 2, 0);
        Assert.Equal(2, objectives.currentStep);
        Host.Run(4);
        Assert.Equal(1, Time.timeScale);
    }

    [Fact]
    public void AMaximalBoundHoldsOnlyAtOrBelowItAndTheLastStepSaysDone()
    {
        StartLevel();
        var objectives = ObjectiveManager.Instance;
        var current = objectives.currentObjective;
        // Switches the live objective to a maximal bound of 1: placing a rabbit leaves it unmet,
        // while killing one wolf meets it within half a second.
        current.useMinimalAmount = false;
        current.useMaximalAmount = true;
        current.maximalAmountAlive = 1;
        Place("Rabbit", 0, 0);
        Assert.Equal(0, objectives.currentStep);
        All(eEntityType.wolf)[0].DoKill();
        Host.Run(0.5f);
        Assert.Equal(1, objectives.currentStep);
        // Lets the new step's announcement run out. Each forced NextObjective then advances one
        // step, and after the last one objectiveActive is false and the text reads Done.
        Host.Run(4);
        objectives.NextObjective(true);
        Assert.Equal(2, objectives.currentStep);
        objectives.NextObjective(true);
        Assert.False(objectives.objectiveActive);
        Assert.Equal("Done", objectives.UIObjectiveText.text);
    }

    [Fact]
    public void TheHandFillsFromTheMergedDecksWithCopies()
    {
        StartLevel();
        var deck = DeckManager.instance;
        var p = GameManager.Instance.globalParameter;
        Assert.Equal(p.NounHandSize, deck.subjectCardsInHand.Count);
        Assert.Equal(p.VerbHandSize, deck.verbCardsInHand.Count);
        // The hand lists hold the deck's own card assets, while every displayed card carries a
        // copy whose name ends in "(Clone)" and which belongs to neither deck.
        Assert.All(deck.subjectCardsInHand, c => Assert.Contains(c, Assets.deck.cardsInDeck.Keys));
        Assert.All(Hand(), c => Assert.DoesNotContain(c.card, Assets.deck.cardsInDeck.Keys.Concat(Assets.startDeck.cardsInDeck.Keys)));
        Assert.All(Hand(), c => Assert.EndsWith("(Clone)", c.card.name));

        // Taking cards out of the hand refills it from the piles, rebuilt when they run empty.
        for (int i = 0; i < 10; i++)
        {
            // Ten rounds each take one noun and one verb out and refill, which empties the piles
            // several times over, yet both hand sizes come back to the parameters.
            deck.RemoveCardInHand(deck.subjectCardsInHand[0]);
            deck.RemoveCardInHand(deck.verbCardsInHand[0]);
            deck.FillHand();
        }
        Assert.Equal(p.NounHandSize, deck.subjectCardsInHand.Count);
        Assert.Equal(p.VerbHandSize, deck.verbCardsInHand.Count);
    }

    [Fact]
    public void ARebuiltPileLeavesOutTheCopiesInHand()
    {
        StartLevel();
        var deck = DeckManager.instance;
        // Emptying both piles and dropping one card from each hand forces FillHand to rebuild the
        // piles.
        deck.subjectCardsInDeck.Clear();
        deck.subjectCardsInHand.RemoveAt(0);
        deck.verbCardsInDeck.Clear();
        deck.verbCardsInHand.RemoveAt(0);
        deck.FillHand();
        int inDeck(string n) => deck.subjectCardsInDeck.Count(c => c.cardName == n) + deck.verbCardsInDeck.Count(c => c.cardName == n);
        int inHand(string n) => deck.subjectCardsInHand.Count(c => c.cardName == n) + deck.verbCardsInHand.Count(c => c.cardName == n);
        // Each of these eleven names totals exactly two over piles and hand together, so the
        // rebuild counts the copies still in hand against each card's allowance.
        foreach (var name in new[] { "Wolves", "Rabbits", "Chickens", "Humans", "Trees", "Hunters", "Eat", "Hunt", "Fear", "CanWalk", "Be" })
            Assert.Equal(2, inDeck(name) + inHand(name));
    }

    [Fact]
    public void PickNewCardDrawsByWeightAndDefaultWeightsReset()
    {
        // Every deck weight is zeroed except Trees at 5 before the level starts, so each draw can
        // only give Trees.
        foreach (var card in Assets.deck.cardsInDeck.Keys.ToList()) Assets.deck.cardsInDeck[card] = 0;
        Assets.deck.cardsInDeck[Assets.subjectCards["Trees"]] = 5;
        StartLevel();
        int before = Hand().Count(c => c.card.cardName == "Trees");
        for (int i = 0; i < 5; i++) DeckManager.instance.PickNewCard();
        // One frame is needed before the five picked cards show up in the hand.
        Host.Step();
        Assert.Equal(before + 5, Hand().Count(c => c.card.cardName == "Trees"));

        // SetDefaultWeights puts every weight back to its card's numberOfPossibleDraw.
        Assets.deck.SetDefaultWeights();
        Assert.All(Assets.deck.cardsInDeck, pair => Assert.Equal(pair.Key.numberOfPossibleDraw, pair.Value));
    }
}
