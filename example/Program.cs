// The start: fixes the random seed, loads scene 0 and runs the frame loop, playing the player's
// mouse through the menu, the level and the card combiner, and prints the text screen.
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs the game without a window from Main: boot, main menu, level select, level load, a scripted
/// card play and a timed run. Host advances frames through Step, Run and RunUntil and provides the
/// mouse through MousePosition and SetMouseButton. Print shows the host's screen text and the
/// per-type creature counts after each phase. DragCardOnto replays a press, a move onto a slot, a
/// release and an exit with one frame between each, so the card and slot handlers see them in the
/// order a real drag gives.
/// </summary>
public static class Program
{
    static void Print(string title)
    {
        Console.WriteLine($"===== {title} (game time {Time.time:0.0} s) =====");
        Console.WriteLine(Host.ScreenText());
        // Counts print only while an EntityManager exists, listing only types with at least one
        // entity, as in "wolf: 2, rabbit: 5".
        var counts = EntityManager.Instance != null && EntityManager.Instance
            ? string.Join(", ", EntityManager.Instance.entitiesByTypes.Where(b => b.entities.Count > 0).Select(b => $"{b.type}: {b.entities.Count}"))
            : "";
        if (counts != "") Console.WriteLine("Creatures: " + counts);
        Console.WriteLine();
    }

    /// <summary>The player's mouse: presses a hand card, drags it onto a slot and releases it there.</summary>
    public static void DragCardOnto(CardUI card, CardCombinerElement slot)
    {
        Host.MousePosition = card.transform.position;
        card.PointerEnterCard();
        Host.SetMouseButton(0, true);
        card.ClickOnCard();
        // A frame runs after each of the press, the move onto the slot, the release and the exit.
        Host.Step();
        Host.MousePosition = slot.transform.position;
        slot.MouseEnter();
        Host.Step();
        Host.SetMouseButton(0, false);
        Host.Step();
        slot.MouseExit();
        Host.Step();
    }

    public static int Main()
    {
        Host.SetScreen(1920, 1080);
        Scenes.Register();
        Host.Reset(7);
        Host.Boot(0);
        // Waits, with a limit of 5, until the menu exists and its main group is fully opaque.
        Host.RunUntil(() => Scenes.Menu != null && Scenes.Menu.mainMenuGroup != null && Scenes.Menu.mainMenuGroup.alpha == 1, 5);
        Host.Step(5);
        Print("Main menu");

        Scenes.Menu.OnClickPuzzle();
        Host.Run(1);
        Print("Level select");

        Scenes.Menu.OnClickPayLevel();
        string lastLoading = "";
        // Prints each new progress text once, and stops when the pathfinding update reports done
        // and the loading screen is gone, with a limit of 20.
        Host.RunUntil(() =>
        {
            var text = LoadingManager.Instance.loadingScreen.activeSelf ? LoadingManager.Instance.progressText.text : "";
            if (text != "" && text != lastLoading) Console.WriteLine(lastLoading = text);
            return UpdateAstarPath.Instance != null && UpdateAstarPath.Instance.isDone && !LoadingManager.Instance.loadingScreen.activeSelf;
        }, 20);
        Console.WriteLine();
        Host.Step(2);
        Print("First objective announced");
        Host.RunUntil(() => ObjectiveManager.Instance.isOnNextObjectiveDisplay == false, 10);
        Print("Level running");

        var combiner = CardCombiner.instance;
        var handCards = DeckManager.instance.cardHand.GetComponentsInChildren<CardUI>();
        // Returns the first hand card with that name, or null if the hand holds none.
        CardUI Find(string name) => handCards.FirstOrDefault(c => c.card.cardName == name);
        var verb = Find("Eat");
        DragCardOnto(Find("Wolves"), combiner.subject);
        DragCardOnto(verb, combiner.verb);
        // Eat is not in the no-complement verb list, so Rabbits goes into the third slot.
        if ((verb.card as VerbCard).verb.requiresComplement) DragCardOnto(Find("Rabbits"), combiner.complement);
        Print("Cards on the combiner");
        combiner.CreateRule();
        Host.Run(2);
        Print("Rule created");

        float start = Time.time, nextPrint = 10;
        float unscaledStart = Time.realtimeSinceStartup;
        // Stops after 60 s of game time or 180 s of real time, whichever comes first, printing
        // every 10 s of game time.
        while (Time.time - start < 60 && Time.realtimeSinceStartup - unscaledStart < 180)
        {
            Host.Step();
            if (Time.time - start >= nextPrint)
            {
                Print($"{nextPrint:0} s of play");
                nextPrint += 10;
            }
        }
        Console.WriteLine($"Errors logged: {Host.Errors.Count}");
        return 0;
    }
}
