/*
 * Gives one entity its own set of FMOD event instances. They are created once in Awake from the
 * event paths set in the inspector. Update copies the entity's transform into every instance each
 * frame, so the 3D sounds follow the entity. The public methods start individual instances;
 * walking and talking are the two with explicit stop calls. OnDestroy stops those two and releases
 * all the instances.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class EntitySoundManager : MonoBehaviour
{
    [EventRef]
    public string cheersEvent;

    [EventRef]
    public string insultEvent;

    [EventRef]
    public string talkEvent;

    [EventRef]
    public string panicEvent;

    /// <summary>
    /// Sent as the entity_type_index parameter to the cheers, insult, talk and panic events only.
    /// </summary>
    public int entityTypeIndex;

    [EventRef]
    public string eatEvent;

    [EventRef]
    public string walkEvent;

    [EventRef]
    public string fightEvent;

    [EventRef]
    public string transformationEvent;

    EventInstance cheers;
    EventInstance insult;
    EventInstance talk;
    EventInstance panic;

    EventInstance eat;
    EventInstance walk;

    EventInstance fight;

    EventInstance transformation;

    private void Awake()
    {
        // Each instance is reused, so calling start again while it is still playing restarts it
        // rather than adding a second copy.
        cheers = RuntimeManager.CreateInstance(cheersEvent);
        // The position is set here, then kept on the entity each Update as it moves.
        cheers.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        insult = RuntimeManager.CreateInstance(insultEvent);
        insult.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        talk = RuntimeManager.CreateInstance(talkEvent);
        talk.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        panic = RuntimeManager.CreateInstance(panicEvent);
        panic.set3DAttributes(RuntimeUtils.To3DAttributes(transform));


        eat = RuntimeManager.CreateInstance(eatEvent);
        eat.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        walk = RuntimeManager.CreateInstance(walkEvent);
        walk.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        fight = RuntimeManager.CreateInstance(fightEvent);
        fight.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        transformation = RuntimeManager.CreateInstance(transformationEvent);
        transformation.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

        // set parameters
        cheers.setParameterByName("entity_type_index", entityTypeIndex);
        insult.setParameterByName("entity_type_index", entityTypeIndex);
        talk.setParameterByName("entity_type_index", entityTypeIndex);
        panic.setParameterByName("entity_type_index", entityTypeIndex);
    }

    private void Update()
    {
        // One attribute set is built per frame and shared by all eight instances.
        var attributes = RuntimeUtils.To3DAttributes(transform);
        cheers.set3DAttributes(attributes);
        insult.set3DAttributes(attributes);
        talk.set3DAttributes(attributes);
        panic.set3DAttributes(attributes);
        eat.set3DAttributes(attributes);
        walk.set3DAttributes(attributes);
        fight.set3DAttributes(attributes);
        transformation.set3DAttributes(attributes);
    }

    /// <summary>
    /// The looping walk and talk sounds stop with the entity; every instance is released, and a
    /// one-shot still playing finishes first.
    /// </summary>
    private void OnDestroy()
    {
        StopWalking();
        StopTalking();
        cheers.release();
        insult.release();
        talk.release();
        panic.release();
        eat.release();
        walk.release();
        fight.release();
        transformation.release();
    }

    /// <summary>
    /// Talking continues until StopTalking is called, which also runs on destroy.
    /// </summary>
    public void StartTalking()
    {
        talk.start();
    }

    public void StopTalking()
    {
        // Fading out lets the event finish its release instead of cutting off.
        talk.stop(STOP_MODE.ALLOWFADEOUT);
    }

    /// <summary>
    /// Insult and the methods after it, up to Fight, have no matching stop; each plays until its
    /// event ends.
    /// </summary>
    public void Insult()
    {
        insult.start();
    }

    public void Panic()
    {
        panic.start();
    }

    public void Cheers()
    {
        cheers.start();
    }

    public void Eat()
    {
        eat.start();
    }
    public void Transformation()
    {
        transformation.start();
    }

    public void Fight()
    {
        fight.start();
    }

    public void StartWalking()
    {
        walk.start();
    }

    public void StopWalking()
    {
        // Called from OnDestroy too, so a walking entity fades out when removed.
        walk.stop(STOP_MODE.ALLOWFADEOUT);
    }
}
