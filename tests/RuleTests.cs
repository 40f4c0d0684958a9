/*
 * Tests subject, verb and complement cards combined into rules and what those rules do to
 * entities. NameCard draws a Name card bound to one live entity, and Kill waits until an entity is
 * destroyed. Rules are built by dragging hand cards into CardCombiner slots or with the CreateRule
 * helper, then checked on entity stats, spawns, sounds and particles. Later tests cover limited
 * rules that refill targets, rules queued before the level starts, a refused rule without its
 * complement, and the rule list UI's animation, removal and lock.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Named cards, rules taking effect and the rule list.</summary>
public class RuleTests : World
{
    /// <summary>
    /// Picks a Name card and steps one frame so it reaches the hand, then returns the last hand
    /// card whose filter targets by name.
    /// </summary>
    static CardUI NameCard()
    {
        DeckManager.instance.PickCard(Assets.subjectCards["Name"]);
        Host.Step();
        return Hand().Last(c => c.card is SubjectCard s && s.filter.targetChoice.HasFlag(EntityFilter.TargetChoice.Name));
    }

    /// <summary>
    /// Kills the entity, waits up to 2 for Unity to report it destroyed, then lets one more frame
    /// pass before the test continues.
    /// </summary>
    static void Kill(Entity e)
    {
        e.DoKill();
        Assert.True(Host.RunUntil(() => e == null, 2));
        Host.Step();
    }

    [Fact]
    public void ANameCardFollowsOneLiveEntity()
    {
        StartLevel();
        var cardUI = NameCard();
        var card = (SubjectCard)cardUI.card;
        var target = card.filter.targetEntity;
        Assert.False(target.isDead);
        // The card name is the entity's name followed by a new line and "the human", and the
        // card's text field shows it.
        Assert.Equal(target.stat.myName + "\nthe human", card.cardName);
        Assert.Equal(card.cardName, cardUI.cardNameField.text);
        var slot = CardCombiner.instance.subject;
        Drag(cardUI, slot);

        // After the named human dies, the filter moves to another live entity and the subject
        // slot's text follows the new name.
        Kill(target);
        var next = card.filter.targetEntity;
        Assert.True(next != null && !next.isDead);
        Assert.Equal(next.stat.myName + "\nthe human", card.cardName);
        Assert.Equal(card.cardName, slot.cardNameText.text);
    }

    [Fact]
    public void ANameCardWithNoEntityKeepsItsNameAndRetries()
    {
        StartLevel();
        // Each human's carried entity is cleared before the kill, and the half second lets every
        // human be removed.
        foreach (var human in All(eEntityType.human)) { human.stat.entityCarried = null; human.DoKill(); }
        Host.Run(0.5f);
        Assert.Empty(All(eEntityType.human));
        var cardUI = NameCard();
        // With no human alive, the card keeps the plain name "Name".
        Assert.Equal("Name", cardUI.card.cardName);
        var human2 = Place("Hunter", 0, 0);
        // Within 2.1 seconds of a new hunter appearing, the card binds to it and updates its text.
        Host.Run(2.1f);
        Assert.Equal(human2.stat.myName + "\nthe human", cardUI.card.cardName);
        Assert.Equal(cardUI.card.cardName, cardUI.cardNameField.text);
    }

    [Fact]
    public void ARuleFromANameCardChangesTheNamedEntityOnly()
    {
        StartLevel();
        var cardUI = NameCard();
        var named = ((SubjectCard)cardUI.card).filter.targetEntity;
        DeckManager.instance.PickCard(Assets.verbCards[VerbCard.VerbList.CanWalk]);
        Host.Step();
        Drag(cardUI, CardCombiner.instance.subject);
        Drag(HandCard("CanWalk"), CardCombiner.instance.verb);
        CardCombiner.instance.CreateRule();
        // After 6 seconds only the named human has move speed 1; other humans keep 1.5.
        Host.Run(6);
        Assert.Equal(1, named.stat.moveSpeed);
        Assert.All(All(eEntityType.human).Where(h => h != named), h => Assert.Equal(1.5f, h.stat.moveSpeed));
    }

    [Fact]
    public void BeWithATypeTransformsTheSubjectsAndPassesTheirIdentityOn()
    {
        StartLevel();
        // Each human's name, gender and job is recorded and sorted by name then job, so the
        // comparison below does not depend on entity order.
        var humans = All(eEntityType.human).Select(h => (h.stat.myName, h.stat.gender, h.stat.job)).OrderBy(x => x.myName).ThenBy(x => x.job).ToArray();
        int chickens = All(eEntityType.chicken).Length;
        var rule = CreateRule("Humans", VerbCard.VerbList.Be, "Chickens");
        Host.Step(2);
        Assert.Empty(All(eEntityType.human));
        // The rule follows the new entities, so removing it resets them.
        Assert.All(rule.targetedEntities, e => Assert.Equal(eEntityType.chicken, e.stat.subType));
        Assert.All(rule.targetedEntities, e => Assert.True(e));
        var newChickens = All(eEntityType.chicken).Where(c => c.stat.myName != "").Select(c => (c.stat.myName, c.stat.gender, c.stat.job)).OrderBy(x => x.myName).ThenBy(x => x.job).ToArray();
        // Every human becomes exactly one chicken, and the named chickens carry the same name,
        // gender and job as the humans did.
        Assert.Equal(chickens + humans.Length, All(eEntityType.chicken).Length);
        Assert.Equal(humans, newChickens);
    }

    [Fact]
    public void BeWithANameCopiesTheNamedEntity()
    {
        StartLevel();
        int humans = All(eEntityType.human).Length, chickens = All(eEntityType.chicken).Length;
        DeckManager.instance.PickCard(Assets.subjectCards["Chickens"]);
        DeckManager.instance.PickCard(Assets.verbCards[VerbCard.VerbList.Be]);
        var name = NameCard();
        Drag(HandCard("Chickens"), CardCombiner.instance.subject);
        Drag(HandCard("Be"), CardCombiner.instance.verb);
        Drag(name, CardCombiner.instance.complement);
        CardCombiner.instance.CreateRule();
        Host.Step(2);
        // The complement is a Name card bound to a human, so every chicken becomes a human and the
        // human count rises by the old chicken count.
        Assert.Empty(All(eEntityType.chicken));
        Assert.Equal(humans + chickens, All(eEntityType.human).Length);
    }

    [Fact]
    public void BeWithAJobGenderOrAlimentationSetsThatStat()
    {
        StartLevel();
        // Be with a job, gender or alimentation sets that stat on the subjects right away, with no
        // steps in between.
        CreateRule("Humans", VerbCard.VerbList.Be, "Hunters");
        Assert.All(All(eEntityType.human), h => Assert.Equal(eEntityJob.hunter, h.stat.job));
        CreateRule("Humans", VerbCard.VerbList.Be, "Females");
        Assert.All(All(eEntityType.human), h => Assert.Equal(eEntityGender.female, h.stat.gender));
        CreateRule("Wolves", VerbCard.VerbList.Be, "Vegetarians");
        Assert.All(All(eEntityType.wolf), w => Assert.Equal(eEntityAlimentation.vegetarian, w.stat.alimentation));
    }

    [Fact]
    public void CanWalkCanTalkAndIsFrighteningChangeTheSubjects()
    {
        StartLevel();
        var trees = All(eEntityType.tree);
        // For each tree, the latest transformation sound at its x and z position is captured
        // before the rule is made.
        var sounds = trees.Select(t => FMODUnity.RuntimeManager.Instances.Last(i => i.path == "event:/Entity/Transformation" && i.attributes.position.x == t.transform.position.x && i.attributes.position.z == t.transform.position.z)).ToArray();
        CreateRule("Trees", VerbCard.VerbList.CanWalk);
        // CanWalk gives each tree speed 1, starts its sound once and adds one applied-rule
        // particle per tree.
        Assert.All(trees, t => Assert.Equal(1, t.stat.moveSpeed));
        Assert.All(sounds, s => Assert.Equal(1, s.startCount));
        Assert.Equal(trees.Length, PoolManager.Instance.GetComponentsInChildren<ParticleSystem>().Count(p => p.name.StartsWith("NewRuleAppliedParticle")));

        CreateRule("Wolves", VerbCard.VerbList.CanTalk);
        Assert.All(All(eEntityType.wolf), w => Assert.True(w.stat.canTalk));
        // IsFrightening makes each wolf scary and gives it one pumpkin.
        CreateRule("Wolves", VerbCard.VerbList.IsFrightening);
        Assert.All(All(eEntityType.wolf), w => Assert.True(w.stat.isScaryForAll && w.pumpkinObjectParent.childCount == 1));
    }

    [Fact]
    public void VerbsWithComplementsActOnThem()
    {
        StartLevel();
        var chickens = All(eEntityType.chicken);
        var humans = All(eEntityType.human);
        var wolves = All(eEntityType.wolf);
        CreateRule("Wolves", VerbCard.VerbList.Eat, "Chickens");
        Assert.All(wolves, w => Assert.Equal(eEntityType.chicken, w.typeToEatForcedByRule));
        CreateRule("Humans", VerbCard.VerbList.Hunt, "Wolves");
        // Superset checks only that the lists contain the complements; they may hold more
        // entities.
        Assert.All(humans, h => Assert.Superset(wolves.ToHashSet(), h.stat.jobEntityToFight.ToHashSet()));
        CreateRule("Rabbits", VerbCard.VerbList.Target, "Chickens");
        Assert.All(All(eEntityType.rabbit), r => Assert.Superset(chickens.ToHashSet(), r.stat.jobEntityToFight.ToHashSet()));
        CreateRule("Rabbits", VerbCard.VerbList.Fear, "Humans");
        Assert.All(All(eEntityType.rabbit), r => Assert.Superset(humans.ToHashSet(), r.stat.scaryEntities.ToHashSet()));

        int rabbits = All(eEntityType.rabbit).Length;
        CreateRule("Chickens", VerbCard.VerbList.Lay, "Rabbits");
        Assert.All(chickens, c => Assert.True(c.stat.canLay && c.stat.entityToLay == Assets.entities["Rabbit"]));
        // After three steps each chicken has laid one rabbit.
        Host.Step(3);
        Assert.Equal(rabbits + chickens.Length, All(eEntityType.rabbit).Length);

        CreateRule("Humans", VerbCard.VerbList.Love, "Chickens");
        Assert.All(humans, h => Assert.Equal(eEntityJob.lover, h.stat.job));
        // Each human's lover list matches the chickens in the same order, and within a second at
        // least one human follows a lover.
        Assert.All(humans, h => Assert.Equal(chickens, h.loverEntities.ToArray()));
        Host.Run(1);
        Assert.Contains(humans, h => h.currentAction == eEntityAction.followLoverEntity);

        // A complement that matches no one leaves the subjects as they are.
        foreach (var c in All(eEntityType.chicken)) Kill(c);
        CreateRule("Rabbits", VerbCard.VerbList.Eat, "Chickens");
        // Eat with no chicken left leaves each rabbit's forced type at something.
        Assert.All(All(eEntityType.rabbit), r => Assert.Equal(eEntityType.something, r.typeToEatForcedByRule));
    }

    [Fact]
    public void ALimitedRuleIsToppedUpAfterItsTargetDies()
    {
        StartLevel();
        // "A Rabbit" targets one rabbit, and the rule is kept in updatableRules so it can be
        // refilled.
        var rule = CreateRule("A Rabbit", VerbCard.VerbList.CanTalk);
        var talking = All(eEntityType.rabbit).Where(r => r.stat.canTalk).ToArray();
        Assert.Single(talking);
        Assert.Contains(rule, RulesManager.instance.updatableRules);
        Kill(talking[0]);
        Assert.DoesNotContain(All(eEntityType.rabbit), r => r.stat.canTalk);
        // Within 5.1 seconds of the target's death, exactly one other rabbit is made to talk.
        Host.Run(5.1f);
        Assert.Single(All(eEntityType.rabbit), r => r.stat.canTalk);

        // A newcomer tops up a rule whose other candidates are all its targets already.
        Assets.subjectCards["A Rabbit"].targetAmount = All(eEntityType.rabbit).Length;
        var every = CreateRule("A Rabbit", VerbCard.VerbList.CanWalk);
        Kill(every.subjectTargets[0]);
        var newcomer = Place("Rabbit", 0, 0);
        // After one target dies, the new rabbit is the only candidate left and is added within 5.1
        // seconds.
        Host.Run(5.1f);
        Assert.Contains(newcomer, every.subjectTargets);
    }

    [Fact]
    public void QueuedRulesStartTwoSecondsAfterTheLevel()
    {
        Host.Boot(2);
        var rule = ScriptableObject.CreateInstance<Rule>();
        rule.InitRule(Assets.subjectCards["Wolves"], Assets.verbCards[VerbCard.VerbList.CanTalk]);
        // The rule is queued in unmanagedRules right after booting the level.
        RulesManager.instance.unmanagedRules.Add(rule);
        // Waits until the first objective's display is done; the queued rule is not active yet.
        Assert.True(Host.RunUntil(() => ObjectiveManager.Instance.currentStep == 0 && !ObjectiveManager.Instance.isOnNextObjectiveDisplay, 10));
        Assert.Empty(RulesManager.instance.currentRules);
        Assert.True(Host.RunUntil(() => RulesManager.instance.currentRules.Count == 1, 5));
        // The rule becomes current at a time of 2 seconds (compared at zero decimals), the queue
        // is emptied and every wolf can talk.
        Assert.Equal(2, Time.time, 0);
        Assert.Empty(RulesManager.instance.unmanagedRules);
        Assert.All(All(eEntityType.wolf), w => Assert.True(w.stat.canTalk));
    }

    [Fact]
    public void AVerbNeedingAMissingComplementIsRefusedAndRulesAreCopied()
    {
        StartLevel();
        // Eat has no complement here, so CreateRule throws ArgumentException.
        Assert.Throws<ArgumentException>(() => RulesManager.instance.CreateRule(Assets.subjectCards["Wolves"], Assets.verbCards[VerbCard.VerbList.Eat]));
        var rule = ScriptableObject.CreateInstance<Rule>();
        rule.InitRule(Assets.subjectCards["Wolves"], Assets.verbCards[VerbCard.VerbList.CanTalk]);
        rule.AddRuleToManager();
        var added = RulesManager.instance.GetCurrentRules().Single();
        // The manager holds a different object from the rule passed in, named from subject and
        // verb.
        Assert.NotSame(rule, added);
        Assert.Equal("Wolves CanTalk", added.ruleName);
    }

    [Fact]
    public void TheRuleEntryFliesInAndTheListOpensForIt()
    {
        StartLevel();
        var button = UIManager.instance.showListButton;
        var closed = button.listObject.transform.localPosition;
        CreateRule("Wolves", VerbCard.VerbList.CanTalk);
        var entry = RulesManager.instance.rulesParentUI.GetComponentsInChildren<RuleUI>().Single();
        Assert.Equal("Wolves CanTalk", entry.text.text);
        // The new entry starts at ruleUIStartPos.
        Assert.Equal(UIManager.instance.ruleUIStartPos.transform.position, entry.ruleGo.transform.position);
        // By 0.5 the list has opened, by 1.1 the entry has reached local zero, and by 1.7 the list
        // is closed again.
        Host.Run(0.5f);
        Assert.NotEqual(closed, button.listObject.transform.localPosition);
        Host.Run(0.6f);
        Assert.Equal(Vector3.zero, entry.ruleGo.transform.localPosition);
        Host.Run(0.6f);
        Assert.Equal(closed, button.listObject.transform.localPosition);

        float icon = button.buttonIcon.localScale.x;
        // Toggling flips the icon's x scale and opens the list within 0.4.
        button.ToggleRuleList();
        Host.Run(0.4f);
        Assert.Equal(-icon, button.buttonIcon.localScale.x);
        Assert.NotEqual(closed, button.listObject.transform.localPosition);
    }

    [Fact]
    public void RemovingARuleResetsItsTargetsAndReappliesTheOthers()
    {
        StartLevel();
        CreateRule("Wolves", VerbCard.VerbList.CanWalk);
        CreateRule("Wolves", VerbCard.VerbList.CanTalk);
        var wolves = All(eEntityType.wolf);
        Assert.All(wolves, w => Assert.Equal(1, w.stat.moveSpeed));
        var click = FMODUnity.RuntimeManager.Instances.First(i => i.path == "event:/UI/Click");
        int clicks = click.startCount;
        RulesManager.instance.rulesParentUI.GetComponentsInChildren<RuleUI>().First(r => r.rule.ruleName == "Wolves CanWalk").RemoveRule();
        // Removing CanWalk sets wolf speed to 2 while CanTalk still applies, leaves one current
        // rule and plays the click once.
        Assert.All(wolves, w => Assert.Equal(2, w.stat.moveSpeed));
        Assert.All(wolves, w => Assert.True(w.stat.canTalk));
        Assert.Single(RulesManager.instance.currentRules);
        Assert.Equal(clicks + 1, click.startCount);
        // The removed entry is gone from the list UI after a step.
        Host.Step();
        Assert.Single(RulesManager.instance.rulesParentUI.GetComponentsInChildren<RuleUI>());
    }

    [Fact]
    public void LockedRulesHideRemoveAndShowTheLock()
    {
        StartLevel();
        CreateRule("Wolves", VerbCard.VerbList.CanTalk);
        // Locking hides each entry's remove button and shows its lock icon.
        RulesManager.instance.LockCurrentRules();
        var entry = RulesManager.instance.rulesParentUI.GetComponentsInChildren<RuleUI>().Single();
        Assert.True(entry.isRuleLocked);
        Assert.False(entry.buttonRemove.activeSelf);
        Assert.True(entry.lockIcon.activeSelf);
    }
}
