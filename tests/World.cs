using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a fresh world built by the example's scene builders.
/// </summary>
public abstract class World
{
    protected World()
    {
        Host.SetScreen(1920, 1080);
        Host.FrameTime = 1f / 30f;
        Scenes.Register();
        Host.Reset(3);
    }

    protected static Assets Assets => Assets.Current;

    /// <summary>Boot scene, then the main menu.</summary>
    protected static MenuManager BootToMenu()
    {
        Host.Boot(0);
        Assert.True(Host.RunUntil(() => Scenes.Menu != null && Scenes.Menu && Scenes.Menu.mainMenuGroup.gameObject.activeSelf, 5));
        Host.Step(2);
        return Scenes.Menu;
    }

    /// <summary>The level on its own, run until the first scan is done and the announcement is over.</summary>
    protected static void StartLevel()
    {
        Host.Boot(2);
        Assert.True(Host.RunUntil(() => UpdateAstarPath.Instance.isDone && ObjectiveManager.Instance.currentStep == 0 && !ObjectiveManager.Instance.isOnNextObjectiveDisplay, 15));
    }

    protected static Entity[] All(eEntityType type) => EntityManager.Instance.GetEntityWithSpecificType(type).ToArray();

    protected static Entity Worker(eEntityJob job) => All(eEntityType.human).First(h => h.stat.job == job);

    protected static Entity Place(string prefab, float x, float z)
    {
        var e = EntityManager.Instance.SpawnNewEntity(Assets.entities[prefab], new Vector3(x, 0, z), Quaternion.identity);
        Host.Step();
        return e;
    }

    protected static T Find<T>(int scene = 2) => Host.RootObjects(scene).SelectMany(r => r.GetComponentsInChildren<T>()).First();

    /// <summary>Holds every other entity still, so one behaviour can be watched.</summary>
    protected static void Only(params Entity[] keep)
    {
        foreach (var e in EntityManager.Instance.allEntities) e.isEnabled = keep.Contains(e);
    }

    protected static void SetParameter(string json) => JsonUtility.FromJsonOverwrite(json, Resources.Load<GlobalParameter>("GlobalParameter"));

    protected static CardUI[] Hand() => DeckManager.instance.cardHand.GetComponentsInChildren<CardUI>();

    protected static CardUI HandCard(string name) => Hand().First(c => c.card.cardName == name);

    protected static void Drag(CardUI card, CardCombinerElement slot) => Program.DragCardOnto(card, slot);

    /// <summary>Deals the cards and combines them on the combiner as the player would, then presses Create.</summary>
    protected static Rule CreateRule(string subject, VerbCard.VerbList verb, string complement = null)
    {
        var combiner = CardCombiner.instance;
        DeckManager.instance.PickCard(Assets.subjectCards[subject]);
        DeckManager.instance.PickCard(Assets.verbCards[verb]);
        if (complement != null) DeckManager.instance.PickCard(Assets.subjectCards[complement]);
        Host.Step();
        Drag(Hand().Last(c => c.card.cardName == subject), combiner.subject);
        Drag(HandCard(verb.ToString()), combiner.verb);
        if (complement != null) Drag(Hand().Last(c => c.card.cardName == complement), combiner.complement);
        int before = RulesManager.instance.currentRules.Count;
        combiner.CreateRule();
        Host.Step();
        Assert.Equal(before + 1, RulesManager.instance.currentRules.Count);
        return RulesManager.instance.currentRules.Last();
    }
}
