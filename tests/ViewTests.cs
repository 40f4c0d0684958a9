/*
 * Drives the camera, entity info panel, sound managers, sky, pooled cooldown and damage-text
 * widgets, random sentence generator and relation scores through the simulated Host. Each test
 * runs on the fresh world that the World base constructor builds. Input is fed by setting Host
 * mouse, wheel and key state and then stepping frames. Host.Step advances whole frames, while Run
 * and RunUntil take a span of game time at the fixed 1/30 s frame. Most tests call StartLevel and
 * then Only() to hold every other entity still, and they assert on public fields of singletons.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Camera, entity info, sound, sky, pooled widgets, random sentence and relations.</summary>
public class ViewTests : World
{
    /// <summary>
    /// Expression-bodied, so it is read afresh on each access and follows whichever
    /// CameraController instance the current test's boot created.
    /// </summary>
    static CameraController Cam => CameraController.Instance;

    [Fact]
    public void TheCameraStartsAtItsInitialZoomAndTheWheelZoomsAndBends()
    {
        StartLevel();
        var camT = Camera.main.transform;
        // The expected height is min plus max times initialZoomRatio, not a lerp between them;
        // with min 10, max 40 and ratio 0.5 that is 30, compared to one decimal place.
        Assert.Equal(Cam.minHeightDistanceZoom + Cam.maxHeightDistanceZoom * Cam.initialZoomRatio, camT.localPosition.y, 1);
        // Bending starts as the lerp between minBending and maxBending by the current zoom ratio,
        // so a ratio of 0 gives minBending exactly.
        Assert.Equal(Mathf.Lerp(Cam.minBending, Cam.maxBending, Cam.zoomRatioDistance), Cam.bendingManager.bendingAmount, 5);

        float height = camT.localPosition.y, bending = Cam.bendingManager.bendingAmount;
        // The wheel value is set again before every Step so that each of the three frames sees a
        // positive scroll of 0.2.
        for (int i = 0; i < 3; i++) { Host.ScrollWheel = 0.2f; Host.Step(); }
        // The extra two seconds let the zoom keep moving before the strict comparisons below: more
        // than 5 units lower, a ratio under 0.2 and less bending.
        Host.Run(2);
        Assert.True(camT.localPosition.y < height - 5);
        Assert.True(Cam.zoomRatioDistance < 0.2f);
        Assert.True(Cam.bendingManager.bendingAmount < bending);
    }

    [Fact]
    public void ARightDragPansWithInertiaInsideTheLimits()
    {
        StartLevel();
        var rig = Cam.transform;
        Host.MousePosition = new Vector3(900, 500, 0);
        Host.SetMouseButton(1, true);
        Host.Step();
        // Button 1 is the right button; moving the pointer 20 pixels left during the held frame
        // moves the rig towards positive x, so the pan runs against the drag.
        Host.MousePosition = new Vector3(880, 500, 0);
        Host.Step();
        Host.SetMouseButton(1, false);
        float x = rig.position.x;
        Assert.True(x > 0);
        // After release the rig keeps moving for five more frames, which is the inertia. Three
        // seconds later it has stopped to two decimals, and y stays at 0.
        Host.Step(5);
        Assert.True(rig.position.x > x);
        Host.Run(3);
        float still = rig.position.x;
        Host.Run(1);
        Assert.Equal(still, rig.position.x, 2);
        Assert.Equal(0, rig.position.y);

        Host.SetMouseButton(1, true);
        Host.Step();
        // Twenty 200-pixel drags to the left push far past the edge, so the rig must end clamped
        // at limitMoveOnWorldX.
        for (int i = 0; i < 20; i++) { Host.MousePosition -= new Vector3(200, 0, 0); Host.Step(); }
        Host.SetMouseButton(1, false);
        Host.Run(2);
        Assert.Equal(Cam.limitMoveOnWorldX, rig.position.x, 2);
    }

    [Fact]
    public void AMiddleDragRotatesWithThePitchClamped()
    {
        StartLevel();
        var rig = Cam.transform;
        Host.MousePosition = new Vector3(900, 500, 0);
        // Button 2 is the middle button. A 50-pixel horizontal move turns the yaw away from 0,
        // then thirty 100-pixel downward moves drive the pitch until it clamps at 40 degrees.
        Host.SetMouseButton(2, true);
        Host.Step();
        Host.MousePosition += new Vector3(50, 0, 0);
        Host.Step(10);
        Assert.NotEqual(0, rig.eulerAngles.y, 1);
        for (int i = 0; i < 30; i++) { Host.MousePosition -= new Vector3(0, 100, 0); Host.Step(); }
        Host.SetMouseButton(2, false);
        Host.Run(1);
        Assert.Equal(40, rig.eulerAngles.x, 1);
    }

    [Fact]
    public void TheCameraLocksAndUnlocksThroughTheConstraintAndBendsFarObjects()
    {
        StartLevel();
        var rabbit = All(eEntityType.rabbit)[0];
        // Locking sets the transform constraint's target, and three seconds bring the rig within
        // half a unit of the rabbit; unlocking clears the target to null.
        Cam.LockPositionOn(rabbit.transform);
        Assert.Same(rabbit.transform, Cam.transformConstraint.target);
        Host.Run(3);
        Assert.True(Vector3.Distance(Cam.transform.position, rabbit.transform.position) < 0.5f);
        Cam.UnlockPosition();
        Assert.Null(Cam.transformConstraint.target);

        var holder = new GameObject("Bent");
        var camPos = Camera.main.transform.position;
        holder.transform.position = camPos + new Vector3(10, 0, 10);
        // The holder is 10 units off the camera in x and z. The same bendingAmount sets its y to
        // -1 normally and to -2 once enablePlanet is on, so planet mode doubles the drop for this
        // offset.
        Cam.bendingAmount = 0.01f;
        Cam.BendingPosition(holder.transform);
        Assert.Equal(-1f, holder.transform.position.y, 3);
        Cam.bendingManager.enablePlanet = true;
        Cam.BendingPosition(holder.transform);
        Assert.Equal(-2f, holder.transform.position.y, 3);
    }

    /// <summary>
    /// Projects the world point to screen, then presses and releases the left button on separate
    /// frames, so the press and the release are each seen by one update.
    /// </summary>
    static void ClickAt(Vector3 world)
    {
        Host.MousePosition = Camera.main.WorldToScreenPoint(world);
        Host.SetMouseButton(0, true);
        Host.Step();
        Host.SetMouseButton(0, false);
        Host.Step();
    }

    [Fact]
    public void ClickingAnEntityShowsItsPanelAndASecondClickLocksTheCamera()
    {
        StartLevel();
        Only();
        var info = EntityInfoDisplay.Instance;
        var human = Place("Hunter", 0, -4);
        // Only() runs again because the first call could not reach the hunter spawned after it.
        // With no arguments every entity, the hunter included, is held still.
        Only();
        // Clicks aim at the centre of the selection collider's bounds so that they land on the
        // entity's selectable area.
        var box = human.selectionEntity.boxCollider.bounds.center;
        ClickAt(box);
        Assert.Same(human, info.entityTarget);
        Assert.True(info.infoParent.gameObject.activeSelf);
        Assert.True(human.isSelected);
        Assert.Equal(human.stat.myName, info.nameText.text);
        Assert.Equal("Human", info.typeText.text);
        Assert.Equal($"{human.heathCurrent} / {human.stat.heathMax}", info.heathText.text);
        Assert.True(info.hungrySlider.gameObject.activeSelf);
        // The panel sits at the screen projection of infoDisplayParent, within one pixel.
        Assert.True((info.infoParent.position - Camera.main.WorldToScreenPoint(human.selectionEntity.infoDisplayParent.position)).magnitude < 1);
        Assert.Contains(human.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("SelectionParticle") && p.isPlaying);
        Assert.False(info.isLocked);

        // A second click on the already selected entity locks the camera onto its transform
        // instead of selecting it again.
        ClickAt(box);
        Assert.True(info.isLocked);
        Assert.Same(human.transform, Cam.transformConstraint.target);

        // A click away from the hunter hides the panel, drops the lock and deselects.
        ClickAt(new Vector3(0, 0, 30));
        Assert.False(info.infoParent.gameObject.activeSelf);
        Assert.False(info.isLocked);
        Assert.False(human.isSelected);
    }

    [Fact]
    public void TLocksTheCameraAndThePanelHidesBehindTheCameraAndFollowsATransformation()
    {
        StartLevel();
        var info = EntityInfoDisplay.Instance;
        var rabbit = Place("Rabbit", 0, -4);
        Only();
        info.Enable(rabbit, rabbit.selectionEntity.infoDisplayParent);
        // T locks the camera while a panel is open. The constraint is then turned off directly, so
        // the camera stays put while the rabbit is moved behind it.
        Host.SetKey(KeyCode.T, true);
        Host.Step();
        Host.SetKey(KeyCode.T, false);
        Assert.True(info.isLocked);
        info.SetCameraConstraintOnEntity(false);

        // Five units behind the camera along its forward axis, the rabbit is out of view and the
        // panel hides; it shows again once the rabbit is back in front.
        rabbit.transform.position = Camera.main.transform.position - Camera.main.transform.forward * 5;
        Host.Step();
        Assert.False(info.infoParent.gameObject.activeSelf);
        rabbit.transform.position = new Vector3(0, 0, -4);
        Host.Step();
        Assert.True(info.infoParent.gameObject.activeSelf);

        // DoTransformOnEntity returns the new entity, and one frame later the panel has retargeted
        // it and shows its type.
        var chicken = rabbit.DoTransformOnEntity(Assets.entities["Chicken"]);
        Host.Step();
        Assert.Same(chicken, info.entityTarget);
        Assert.Equal("Chicken", info.typeText.text);
    }

    [Fact]
    public void TheSoundManagersPlayAndSetTheirParameters()
    {
        StartLevel();
        // Takes the last instance with the path, so the most recently created instance of an event
        // is the one checked.
        FMOD.Studio.EventInstance Event(string path) => FMODUnity.RuntimeManager.Instances.Last(i => i.path == path);
        Assert.True(Event("event:/Ambiance").playing);
        Assert.True(Event("event:/Music").playing);
        // The ambiance height parameter mirrors the camera zoom ratio to three decimals.
        Assert.Equal(Cam.zoomRatioDistance, Event("event:/Ambiance").parameters["height"], 3);
        var sound = SoundManager.instance;
        // The music_state parameter follows musicState one frame after MusicProgress, and
        // ResetMusic brings it back to 1.
        sound.MusicProgress();
        Host.Step();
        Assert.Equal(sound.musicState, Event("event:/Music").parameters["music_state"]);
        sound.ResetMusic();
        Host.Step();
        Assert.Equal(1, Event("event:/Music").parameters["music_state"]);
        sound.Click(); sound.CardDropped(); sound.CardPicked();
        Assert.True(Event("event:/UI/Click").playing && Event("event:/UI/CardDrop").playing && Event("event:/UI/CardPickup").playing);

        var rabbit = Place("Rabbit", 0, 0);
        Only(rabbit);
        var own = FMODUnity.RuntimeManager.Instances.Where(i => i.path.StartsWith("event:/Entity/")).ToList();
        var walk = own.Last(i => i.path == "event:/Entity/Walk");
        // The entity type enum value is passed to the panic event as the float parameter
        // entity_type_index.
        Assert.Equal((float)eEntityType.rabbit, own.Last(i => i.path == "event:/Entity/Panic").parameters["entity_type_index"]);
        // Walk must start within 3 s and stop within 10; by then the rabbit has left x = 0, and
        // the walk event's x and z match its position.
        Assert.True(Host.RunUntil(() => walk.playing, 3));
        Assert.True(Host.RunUntil(() => !walk.playing, 10));
        // The sounds follow the rabbit.
        Assert.NotEqual(0, rabbit.transform.position.x);
        Assert.Equal(rabbit.transform.position.x, walk.attributes.position.x, 3);
        Assert.Equal(rabbit.transform.position.z, walk.attributes.position.z, 3);
        rabbit.ScaredBy(All(eEntityType.wolf)[0]);
        Assert.True(own.Last(i => i.path == "event:/Entity/Panic").playing);

        // Destroyed entities and managers release their sounds, and the music and ambiance stop.
        var mine = own.Skip(own.Count - 8).ToList();
        // The last eight entity instances are taken as the rabbit's, and every one must be
        // released half a second after it dies.
        rabbit.DoKill();
        Host.Run(0.5f);
        Assert.All(mine, i => Assert.True(i.released));
        Assert.False(walk.playing);
        // Destroying the SoundManager object stops the ambiance and music and releases them along
        // with the UI click.
        UnityEngine.Object.Destroy(sound.gameObject);
        Host.Step();
        Assert.False(Event("event:/Ambiance").playing || Event("event:/Music").playing);
        Assert.True(Event("event:/Ambiance").released && Event("event:/Music").released && Event("event:/UI/Click").released);
    }

    [Fact]
    public void TheSkyCyclesItsHue()
    {
        BootToMenu();
        var sky = Funly.SkyStudio.TimeOfDayController.instance;
        // skyUpdates is a counter, so the later comparison shows the sky profile was updated
        // during the second of run time.
        int updates = sky.skyUpdates;
        Host.Run(1);
        var middle = sky.skyProfile.GetGroup<Funly.SkyStudio.ColorKeyframeGroup>("SkyMiddleColorKey").keyframes[0].color;
        var upper = sky.skyProfile.GetGroup<Funly.SkyStudio.ColorKeyframeGroup>("SkyUpperColorKey").keyframes[0].color;
        Assert.Equal(middle, upper);
        // Middle and upper keys share one colour with saturation and value at 0.8 and hue
        // timeSinceLevelLoad × 0.15 wrapped to [0, 1); after 10 s that is 1.5 mod 1 = 0.5.
        Color.RGBToHSV(middle, out float h, out float s, out float v);
        Assert.Equal(0.8f, s, 3);
        Assert.Equal(0.8f, v, 3);
        Assert.Equal(Time.timeSinceLevelLoad * 0.15f % 1, h, 2);
        Assert.True(sky.skyUpdates > updates);
    }

    [Fact]
    public void TheCooldownWidgetFollowsScalesCountsAndRestarts()
    {
        StartLevel();
        var target = Place("Rabbit", 0, 0);
        Only();
        // A one-second cooldown with the flag true: at 0.5 s the widget sits on the target's
        // screen point, its slider equals its cooldown and it has not ended; by 1.1 s it has.
        var widget = PoolManager.Instance.SpawnCooldownInterface(target.selectionEntity.infoDisplayParent, 1, true);
        Host.Run(0.5f);
        Assert.True((widget.parent.position - Camera.main.WorldToScreenPoint(target.selectionEntity.infoDisplayParent.position)).magnitude < 0.01f);
        // The scale is 1 plus the zoom curve sampled at 1 - zoomRatioDistance, so a ratio of 0
        // samples the curve at 1.
        Assert.Equal(1 + widget.scaleOnZoomCurve.Evaluate(1 - Cam.zoomRatioDistance), widget.parent.localScale.x, 3);
        Assert.False(widget.ended);
        Assert.Equal(widget.cooldown, widget.cooldownSlider.value, 3);
        Host.Run(0.6f);
        Assert.True(widget.ended);
        // Despawning pools the widget and the next spawn hands back the same object reset. It is
        // not ended, and with the flag false its cooldown stays at 0 through a second.
        PoolManager.Instance.Despawn(widget.transform);
        var again = PoolManager.Instance.SpawnCooldownInterface(target.selectionEntity.infoDisplayParent, 5, false);
        Assert.Same(widget, again);
        Assert.False(again.ended);
        Assert.Equal(0, again.cooldown);
        Host.Run(1);
        Assert.Equal(0, again.cooldown);
    }

    [Fact]
    public void ADamageTextShowsRisesFadesAndDespawns()
    {
        StartLevel();
        var holder = new GameObject("Holder");
        // Spawned under the holder at zero offset. Setting damageValue writes the text, and the
        // holder is set to y 0.5 and rises to 1 within 0.55 s.
        var text = PoolManager.Instance.Spawn(Assets.damageTextPrefab, holder.transform, Vector3.zero, false).GetComponent<DamageTextTMP>();
        text.damageValue = 12;
        Assert.Equal("12", text.tmp.text);
        Assert.Equal(1, text.tmp.color.a);
        Assert.Equal(0.5f, holder.transform.position.y, 3);
        Host.Run(0.55f);
        Assert.Equal(1f, holder.transform.position.y, 2);
        Assert.True(text.gameObject.activeSelf);
        // It then fades to zero alpha over the next quarter second and deactivates.
        Host.Run(0.25f);
        Assert.Equal(0, text.tmp.color.a, 3);
        Assert.False(text.gameObject.activeSelf);
    }

    [Fact]
    public void TheRandomSentenceReadsTheWordListsAndFollowsThePluralRules()
    {
        BootToMenu();
        // The generator lives in scene 1, the menu, so Find searches that scene's root objects.
        var random = Find<RandomText>(1);
        Assert.Equal("A", random.article[0]);
        Assert.Contains("eats", random.verbSingle);
        Assert.Contains("eat", random.verbPluriel);
        // The default English sentence is four words and a full stop.
        Assert.Matches(@"^\w+ \w+ \w+ \w+\.$", random.sentence);

        random.language = RandomText.eLanguage.French;
        // SendMessage reruns Start so the lists reload for French. They are then overwritten with
        // one noun and two articles so that only two sentences are possible.
        random.SendMessage("Start");
        Assert.Contains("mangent", random.verbPluriel);
        random.article = new System.Collections.Generic.List<string> { "Un", "Des" };
        random.noun = new System.Collections.Generic.List<string> { "oiseau" };
        random.verbSingle = new System.Collections.Generic.List<string> { "mange" };
        random.verbPluriel = new System.Collections.Generic.List<string> { "mangent" };
        var seen = new System.Collections.Generic.HashSet<string>();
        for (int i = 0; i < 20; i++) { random.GenerateSentence(); seen.Add(random.sentence); }
        // In French, "Des" takes the plural verb and pluralises the subject with an x, and in both
        // sentences the object is "des oiseaux".
        Assert.Equal(new[] { "Des oiseaux mangent des oiseaux.", "Un oiseau mange des oiseaux." }, seen.OrderBy(x => x).ToArray());

        random.language = RandomText.eLanguage.English;
        random.SendMessage("Start");
        random.article = new System.Collections.Generic.List<string> { "A", "Some" };
        random.noun = new System.Collections.Generic.List<string> { "bus" };
        random.verbSingle = new System.Collections.Generic.List<string> { "sees" };
        random.verbPluriel = new System.Collections.Generic.List<string> { "see" };
        seen.Clear();
        for (int i = 0; i < 20; i++) { random.GenerateSentence(); seen.Add(random.sentence); }
        // In English, "bus" stays unchanged in both places and the object has no article; only the
        // verb follows the article.
        Assert.Equal(new[] { "A bus sees bus.", "Some bus see bus." }, seen.OrderBy(x => x).ToArray());
    }

    [Fact]
    public void RelationsStartAtFiftyClampAndMapToStatusesAndScoresAreWeighted()
    {
        // Boots the level scene without waiting for the scan, because only the relation data and
        // the global parameters are used.
        Host.Boot(2);
        var relation = new EntityRelation();
        // A new entry starts at score 50 with neutral status.
        relation.AddNewEntry(null);
        Assert.Equal(50, relation.Score);
        Assert.Equal(eRelationStatus.neutral, relation.status);
        (float score, eRelationStatus status)[] cases = { (150, eRelationStatus.friend), (40, eRelationStatus.enemy), (30, eRelationStatus.antagonist), (-10, eRelationStatus.nemesis) };
        // 150 clamps to 100 and maps to friend. 40, 30 and -10 step down through enemy, antagonist
        // and nemesis, the last clamped to 0.
        foreach (var (score, status) in cases)
        {
            relation.Score = score;
            relation.CheckStatus();
            Assert.Equal(status, relation.status);
            Assert.InRange(relation.Score, 0, 100);
        }

        var p = GameManager.Instance.globalParameter;
        // 300 enemy talk draws give only -5 or 2, with -5 in 170 to 230 of them, about two in
        // three.
        var talks = Enumerable.Range(0, 300).Select(_ => p.GetSocialTalkScores(eRelationStatus.enemy)).ToList();
        Assert.Equal(new[] { -5f, 2f }, talks.Distinct().OrderBy(x => x).ToArray());
        Assert.InRange(talks.Count(t => t == -5f), 170, 230);
        Assert.Equal(0, p.GetSocialTalkScores(eRelationStatus.nemesis));
        var cheers = Enumerable.Range(0, 300).Select(_ => p.GetSocialCheerScores(eRelationStatus.friend)).ToList();
        // Friend cheers give 5 in 195 to 255 of 300 draws, about three in four. A nemesis gets a
        // fixed 0 for talk and -10 for cheer.
        Assert.InRange(cheers.Count(c => c == 5f), 195, 255);
        Assert.Equal(-10, p.GetSocialCheerScores(eRelationStatus.nemesis));
    }
}
