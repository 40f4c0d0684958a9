/*
 * Simulates one creature or object in a Unity scene. Each frame, Update advances hunger, health
 * regeneration, laying and fear checks, then chooses a job or feeding goal, and DoCurrentAction
 * steps the active state. Assigning currentAction runs OnUpdateCurrentAction, which does the
 * one-time setup for the new state (destination, particles, cancelling waits). DoCurrentAction
 * tests for arrival or failure and makes the next assignment. Movement goes through the A*
 * Pathfinding Project components, which ActiveMovement and StopMovement switch on and off
 * together. Death, transformation and dropping create replacement entities through EntityManager,
 * and TransmissionDataToEntity can pass stats, id, stockage slot and selection on to them.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Pathfinding.RVO;
using DG.Tweening;

public class Entity : MonoBehaviour
{
    #region Variables
    [HideInInspector]
    public bool isEnabled;

    [Header("Main")]
    public string id;
    /// <summary>
    /// Every assignment runs OnUpdateCurrentAction, even when the value does not change.
    /// Re-assigning nothing is therefore how the code asks for a fresh wander target. Assignments
    /// made inside OnUpdateCurrentAction re-enter it before the outer call finishes. Writing
    /// _currentAction directly skips all of that setup.
    /// </summary>
    public eEntityAction currentAction { get { return _currentAction; } set{ _currentAction = value; OnUpdateCurrentAction();} }
    public eEntityAction _currentAction;
    public float heathCurrent;
    public float hungerScore;
    public EntityStatSetup entityStatSetup;
    public EntityStat stat;
    public Entity loverEntityToFollow;
    /// <summary>
    /// Setting true calls StopMovement. Setting false calls ActiveMovement, which also resets
    /// currentAction to nothing.
    /// </summary>
    public bool isCarried 
    { 
        get { return _isCarried; }
        set
        {
            _isCarried = value;
            OnUpdateIsCarried();
        }
    }
    /// <summary>
    /// Only a true value has an effect (movement stops). Setting false just stores the flag, so
    /// movement must be restored by whoever frees the slot.
    /// </summary>
    public bool isOnStockage 
    { 
        get { return _isOnStockage; }
        set
        {
            _isOnStockage = value;
            OnUpdateIsOnStockage();
        }
    }
    /// <summary>
    /// Toggles the selection ring particle. The null checks in OnUpdateIsSelected keep it to at
    /// most one particle per entity.
    /// </summary>
    public bool isSelected 
    { 
        get { return _isSelected; }
        set
        {
            _isSelected = value;
            OnUpdateIsSelected();
        }
    }
    public bool _isCarried;
    public bool _isOnStockage;
    public bool _isSelected;
    public bool doSpawnNewEntity;

    [Header("Ratio action type")]
    public float ratio_job;
    /// <summary>
    /// Recomputed each frame as hungerScore times stat.hungerRatio while hunger is tracked. Update
    /// starts feeding only when this exceeds ratio_job and the search threshold.
    /// </summary>
    public float ratio_alimentation;

    [Header("Reference components & objects")]
    public GameObject obstacleColliderObject;
    public Transform modelParent;
    public Transform visualFeedbackParent;
    public Transform carryObjectParent;
    public Transform jobToolObjectParent;
    public Transform pumpkinObjectParent;
    public Animator animator;
    public SelectionEntity selectionEntity;
    /// <summary>
    /// meshRenderers and baseColorsMainOnMeshRenderers are parallel by index. TakeDamage reads both
    /// with the same index, so they must stay filled in the same order.
    /// </summary>
    private MeshRenderer[] meshRenderers;
    private List<Color> baseColorsMainOnMeshRenderers;

    private RVOController aiRVOController;
    private Seeker aiSeeker;
    private AIPath aiPath;
    private AIDestinationSetter aiDestinationSetter;

    [Header("Targets")]
    public Entity entityTarget;
    public Entity agressiveEntityTarget;
    public Ground groundTarget;
    public Stockage stockageTarget;
    public Stockage myStockage;
    public eEntityType typeToEatForcedByRule;

    [HideInInspector]
    public bool isDead;

    /// <summary>
    /// The last* fields are snapshots compared against live values each frame to detect edges.
    /// lastSpeed starts at 0, so the first SetPathfindingAttribute call counts as coming from a
    /// static state.
    /// </summary>
    private Vector3 lastPosition;
    private float lastSpeed;
    private float lastHeath;
    private bool lastCanLay;
    private eEntityAction lastCurrentAction;
    private Vector3 lastPositionGroup;
    /// <summary>
    /// Holds the job from before starvation overrode it. EatFood compares against it and restores
    /// it, and it is only written in InitEntity.
    /// </summary>
    private eEntityJob lastJob;

    [Header("Debug")]
    [SerializeField]
    private bool isWaiting;
    [SerializeField]
    private bool isHungry;
    [SerializeField]
    private float cooldownWaiting;
    [SerializeField]
    private float cooldownOnFight;
    [SerializeField]
    private float cooldownTakeDamageByAlimentation;
    [SerializeField]
    private float cooldownForLaying;
    [SerializeField]
    private float cooldownForLayingGoal;
    [SerializeField]
    private float cooldownHeathRegeneration;
    [SerializeField]
    private float cooldownNoDamage;
    [SerializeField]
    public  List<Entity> loverEntities = new List<Entity>();
    /// <summary>
    /// Seconds since the last currentAction assignment. It is reset in OnUpdateCurrentAction, and
    /// DoCurrentAction uses it as a 7 second give-up limit for wandering and fleeing.
    /// </summary>
    [SerializeField]
    private float cooldownActionMovement;
    private ParticleSystem loveParticle;
    private ParticleSystem veryHungryParticle;
    private ParticleSystem selectionParticle;
    private Transform talkParticleTransform;
    private Transform fleeParticleTransform;
    public  bool canCheersSocialAction = true;
    private CooldownInterface cooldownInterface;
    public List<Rule> referencedInRules = new List<Rule>();

    [HideInInspector]
    public bool canUpdateAstarPathfinding;
    public System.Action onDisableActions;
    [HideInInspector]
    public EntitySoundManager entitySoundManager;
    private bool isMoving;

    /// <summary>
    /// Handle of the single pending wait, kept so StopWaiting can cancel it with StopCoroutine.
    /// </summary>
    IEnumerator waitingToNextActionCoroutine;
    #endregion
    
    #region Basic Monobehaviour Function
    void Awake()
    {
        // The base colours are captured here, before any damage flash can tint the materials, so
        // TakeDamage has a clean value to reset to. Reading .material gives each renderer its own
        // material instance, so the flash only affects this entity.
        meshRenderers = modelParent.GetComponentsInChildren<MeshRenderer>();
        baseColorsMainOnMeshRenderers = new List<Color>();
        for(int i = 0; i < meshRenderers.Length; i++)
        {
            baseColorsMainOnMeshRenderers.Add(meshRenderers[i].material.color);
        }
        // Goes through the setter. With no selection particle yet, it changes nothing visible.
        isSelected = false;

        aiRVOController = GetComponent<RVOController>();
        aiSeeker = GetComponent<Seeker>();
        aiPath = GetComponent<AIPath>();
        aiDestinationSetter = GetComponent<AIDestinationSetter>();
        entitySoundManager = GetComponent<EntitySoundManager>();

        // stat is built in Awake, so it already exists when Start registers the entity with the
        // managers.
        InitEntity();
    }

    void Start()
    {
        EntityManager.Instance.AddToManager(this);
        ObjectiveManager.Instance?.RegisterEntity(this);
    }

    void OnDestroy()
    {
        // Subscribers are notified before the entity leaves the managers' registries.
        onDisableActions?.Invoke();
        EntityManager.Instance?.RemoveToManager(this);
        ObjectiveManager.Instance?.UnregisterEntity(this);
    }

    public void InitEntity()
    {
        // Works on the result of Copy() and then replaces the three lists with new empty ones. Job
        // targets, stock targets and scary entities therefore start empty for this instance
        // whatever the setup held.
        stat = entityStatSetup.entityStat.Copy();

        stat.jobEntityToFight = new List<Entity>();
        stat.jobEntityToStock = new List<Entity>();
        stat.scaryEntities = new List<Entity>();
        // eEntityType.something is the "no forced food" value tested throughout hunger, job and
        // feeding logic.
        typeToEatForcedByRule = eEntityType.something;

        // Health and the snapshots start equal to the live values. The first Update then sees no
        // damage, no lay edge and no tree-group move.
        heathCurrent = stat.heathMax;
        lastHeath = heathCurrent;
        lastCanLay = stat.canLay;
        lastPosition = transform.position;
        lastPositionGroup = lastPosition;
        lastJob = stat.job;
        // SetGender must run before SetName, because the name file is chosen from the gender.
        SetGender();
        SetName();
        SetPathfindingAttribute();
        SetCarryObject();
        SetJobTool();
        SetPumpkin();

        // Rules are applied one frame after initialisation rather than immediately. The
        // null-conditional skips this when no RulesManager instance exists.
        StartCoroutine(Utils.OneFrameDelay(() => 
        { 
            RulesManager.instance?.ApplyRulesToEntity(new Entity[] { this });
        }));

        // The timed transformation starts only for a positive timer. Zero or negative disables it.
        if (stat.transformationTimer > 0)
        {
            StartCoroutine(TransformationCooldown());
        }

        // Starting the cheer cooldown here means a freshly created entity waits
        // SocialCheerDurationCooldown before its first cheer.
        StartCoroutine(CheersCooldown());
    }

    public void TryRemoveFromList(Entity other, ref List<Entity> listTarget)
    {
        if (other == null)
            return;

        if (listTarget.Contains(this))
        {
            listTarget.Remove(this);
        }
    }
    #endregion

    #region Gender & Name
    public void SetGender()
    {
        switch (stat.subType)
        {
            case eEntityType.human:
            case eEntityType.rabbit:
            case eEntityType.chicken:
                // Random.Range with integer bounds excludes the maximum, so this picks 1 or 2.
                // Only humans, rabbits and chickens without a gender get one.
                if (stat.gender == eEntityGender.nothing)
                    stat.gender = (eEntityGender)UnityEngine.Random.Range(1, 3);
                break;
        }
    }

    public void SetName()
    {
        // Loads NameList/{subType}_{n}. n is the gender value minus one, or a random 0 or 1 when
        // the gender is nothing or other. For example, a rabbit whose gender value is 2 loads
        // NameList/rabbit_1.
        var _textAsset = Resources.Load<TextAsset>(string.Format("NameList/{0}_{1}", stat.subType.ToString(), stat.gender == eEntityGender.nothing || stat.gender == eEntityGender.other? UnityEngine.Random.Range(0, 2) : (int)stat.gender - 1));

        // With no matching resource, myName keeps whatever the stat copy held.
        if(_textAsset == null)
        {
            return;
        }

        // Carriage returns are stripped before splitting on newline, so CRLF files do not leave a
        // trailing \r on the chosen name.
        var _text = _textAsset.text.Replace("\r", "");
        var _stringList = _text.Split('\n');
        stat.myName = _stringList[UnityEngine.Random.Range(0, _stringList.Length)];
    }
    #endregion

    #region Setup Parameter Functions

    public void SetPathfindingAttribute()
    {
        // The obstacle collider is set here only while the previous speed was 0, which covers the
        // first call. Otherwise the Active/StopMovement branch below decides its state.
        if(lastSpeed == 0)
        {
            obstacleColliderObject.SetActive(!stat.isTraversable);
        }

        lastSpeed = stat.moveSpeed;
        // A positive speed enables the agent components and resets currentAction. Zero or less
        // disables them and may trigger a graph rescan.
        if(stat.moveSpeed > 0)
        {
            ActiveMovement();
        }
        else
        {
            StopMovement();
        }
        aiPath.canMove = stat.moveSpeed > 0;
        aiPath.maxSpeed = stat.moveSpeed;
        // Traversable entities go to the default (zero) RVO layer, and all others use
        // DefaultAgent.
        aiRVOController.layer = stat.isTraversable ? default(RVOLayer) : RVOLayer.DefaultAgent;
    }

    public void SetCarryObject()
    {
        // stat.entityCarried from the setup acts as a template. It is replaced by a spawned
        // instance of its subtype, parented to the carry point. Setting isCarried on that instance
        // stops its movement.
        if(stat.entityCarried == null)
            return;

        stat.entityCarried = EntityManager.Instance.SpawnNewEntity(stat.entityCarried.stat.subType, transform.position, transform.rotation, carryObjectParent, true);
        stat.entityCarried.isCarried = true;
    }

    public void SetJobTool()
    {
        // The current tool is despawned first, so the parent holds at most one tool. Jobs without
        // a case here end up with no tool.
        if(jobToolObjectParent.childCount > 0)
        {
            PoolManager.Instance.Despawn(jobToolObjectParent.GetChild(0));
        }

        switch (stat.job)
        {
            case eEntityJob.lumberjack:
                PoolManager.Instance.SpawnLumberjackTool(jobToolObjectParent);
                break;
            case eEntityJob.hunter:
                PoolManager.Instance.SpawnHunterTool(jobToolObjectParent);
                break;
            case eEntityJob.gatherer:
                PoolManager.Instance.SpawnGathererTool(jobToolObjectParent);
                break;
            case eEntityJob.lover:
                PoolManager.Instance.SpawnBouquetTool(jobToolObjectParent);
                break;
            case eEntityJob.wander:
                PoolManager.Instance.SpawnFadedBouquetTool(jobToolObjectParent);
                // wander is the job a lover falls back to when no lovers remain, so the love
                // particle is stopped along with the bouquet swap.
                if (loveParticle != null)
                {
                    loveParticle.Stop();
                    loveParticle = null;
                }
                
                break;
        }
    }

    public void SetPumpkin()
    {
        // Same replace-then-spawn pattern as the job tool. Only entities scary to all carry the
        // pumpkin.
        if (pumpkinObjectParent.childCount > 0)
        {
            PoolManager.Instance.Despawn(pumpkinObjectParent.GetChild(0));
        }
        if (stat.isScaryForAll)
        {
            PoolManager.Instance.SpawnPumpkin(pumpkinObjectParent);
        }
    }
    #endregion

    #region Updates

    private void OnUpdateIsCarried()
    {
        if(_isCarried)
        {
            StopMovement();
        }
        else
        {
            ActiveMovement();
        }
    }

    private void OnUpdateIsOnStockage()
    {
        if(_isOnStockage)
        {      
            // Reaching a stockage freezes the entity. Update then waits 3 seconds on it and
            // releases the slot.
            StopMovement();
        }
    }

    private void OnUpdateIsSelected()
    {
        if(_isSelected == true && selectionParticle == null)
        {
            // The ring is placed just above the feet and sized by stat.scale.
            selectionParticle = PoolManager.Instance.SpawnSelectionParticle(transform, transform.position + Vector3.up * 0.1f, stat.scale);
        } 
        else if(_isSelected == false && selectionParticle != null)
        {
            selectionParticle.Stop();
            selectionParticle = null;
        }
    }

    private void StopMovement()
    {
        // While stopped, a non-traversable entity turns its obstacle collider on, so pathfinding
        // treats it as a blocker. The graph is rescanned at most once per move-to-stop change,
        // because ActiveMovement re-arms canUpdateAstarPathfinding.
        obstacleColliderObject.SetActive(!stat.isTraversable);
        aiRVOController.enabled = false;
        aiPath.enabled = false;
        aiSeeker.enabled = false;
        aiDestinationSetter.enabled = false;
        if(canUpdateAstarPathfinding)
        {
            canUpdateAstarPathfinding = false;
            UpdateAstarPath.Instance.ApplyNewScan();
        }
    }

    private void ActiveMovement()
    {
        // The entity's own obstacle collider is off while it moves. Resetting currentAction to
        // nothing makes it pick a new wander target straight away.
        obstacleColliderObject.SetActive(false);
        aiRVOController.enabled = true;
        aiPath.enabled = true;
        aiSeeker.enabled = true;
        aiDestinationSetter.enabled = true;
        currentAction = eEntityAction.nothing;
        canUpdateAstarPathfinding = true;
    }

    public void DoLaySpawnEffect()
    {
        PoolManager.Instance.SpawnLayParticle(transform.position);

        // Clears the path target before freezing. The new entity stays still for 1.5 seconds and
        // then resumes moving, unless another wait was already running.
        SetDestination(null);
        StopMovement();
        WaitingToNextAction(1.5f, () => 
        {
            ActiveMovement();
        });
    }


    // Update is called once per frame
    void Update()
    {
        // Nothing below runs until isEnabled is set. That includes death, hunger and action logic.
        if(!isEnabled)
        {
            return;
        }

        #region Alimentation

        // Death is checked first, so an entity at zero health does no other work this frame. The
        // isDead guard makes the repeated calls over later frames harmless.
        if (heathCurrent <= 0)
        {
            Death();
            return;
        }

        // Hunger is tracked for entities that need to eat, and also for those given a forced food
        // type by a rule even if needToEat is false.
        if(stat.needToEat || typeToEatForcedByRule != eEntityType.something)
        {
            hungerScore += stat.hungerSpeed * Time.deltaTime;
            hungerScore = Mathf.Clamp(hungerScore, 0f, 100f);
            // The hungry particle spawns once on crossing StepAlimentationToSearchFood. It spawns
            // again only after hunger drops below the threshold and rises back over it.
            if(hungerScore >= GameManager.Instance.globalParameter.StepAlimentationToSearchFood && !isHungry)
            {
                isHungry = true;
                PoolManager.Instance.SpawnHungryParticle(visualFeedbackParent, Vector3.up * 0.5f);
            }
            else if (hungerScore < GameManager.Instance.globalParameter.StepAlimentationToSearchFood && isHungry)
            {
                isHungry = false;
            }

            if (hungerScore >= 100)
            {
                if(veryHungryParticle == null)
                {
                    veryHungryParticle = PoolManager.Instance.SpawnVeryHungryParticle(visualFeedbackParent, Vector3.up * 0.5f);
                    veryHungryParticle.Play();
                }

                // Starvation damage applies only when needToEat is set. The timer starts at 0, so
                // the first hit lands on reaching 100, then one hungerDamage per second. With
                // hungerDamage 5 and 100 health, that means death in about 20 seconds, since
                // regeneration needs hunger below its threshold.
                if(stat.needToEat)
                {
                    cooldownTakeDamageByAlimentation -= Time.deltaTime;
                    if(cooldownTakeDamageByAlimentation <= 0f)
                    {
                        cooldownTakeDamageByAlimentation = 1f;
                        heathCurrent -= stat.hungerDamage;
                    }
                }

                // A starving entity takes a feeding job once, while its job still equals lastJob
                // and is not already a feeding job. A carnivorous predator becomes superPredator,
                // other carnivores become predator, vegetarians become herbivore and omnivores
                // become omnivore. For example, a carnivorous lumberjack becomes a predator.
                if(stat.job == lastJob && stat.job != eEntityJob.superPredator && stat.job != eEntityJob.herbivore && stat.job != eEntityJob.omnivore)
                {
                    if (stat.alimentation == eEntityAlimentation.carnivorous && lastJob == eEntityJob.predator)
                        stat.job = eEntityJob.superPredator;

                    else if (stat.alimentation == eEntityAlimentation.carnivorous)
                        stat.job = eEntityJob.predator;

                    else if (stat.alimentation == eEntityAlimentation.vegetarian)
                        stat.job = eEntityJob.herbivore;

                    else if (stat.alimentation == eEntityAlimentation.omnivorous)
                        stat.job = eEntityJob.omnivore;

                    currentAction = eEntityAction.nothing;

                    // The entity is re-registered around emptied job lists. EatFood does the same
                    // when restoring the old job.
                    EntityManager.Instance.RemoveToManager(this);
                    stat.jobEntityToFight = new List<Entity>();
                    stat.jobEntityToStock = new List<Entity>();
                    EntityManager.Instance.AddToManager(this);
                }
            }
            else if(veryHungryParticle != null)
            {
                veryHungryParticle.Stop();
                veryHungryParticle = null;
            }
            ratio_alimentation = hungerScore * stat.hungerRatio;
        }
        
        #endregion

        if(lastSpeed != stat.moveSpeed)
        {
            SetPathfindingAttribute();
        }

        // Damage is detected by comparing health with the previous frame. Any outside subtraction,
        // such as an attacker's hit, triggers TakeDamage on the next Update. A rise only refreshes
        // the snapshot.
        if (lastHeath != heathCurrent)
        {
            if(heathCurrent < lastHeath)
            {
                TakeDamage();
            }
            lastHeath = heathCurrent;
        }

        // Counts up to the regeneration threshold and stops there. TakeDamage and the fight and
        // flee setups reset it to 0.
        if(cooldownNoDamage < GameManager.Instance.globalParameter.NoDamageCooldownNeededToHeathRegeneration)
        {
            cooldownNoDamage += Time.deltaTime;
        }
        // Regeneration passive
        if (heathCurrent != stat.heathMax && hungerScore < GameManager.Instance.globalParameter.HungerScoreToHeathRegeneration && cooldownNoDamage >= GameManager.Instance.globalParameter.NoDamageCooldownNeededToHeathRegeneration)
        {
            cooldownHeathRegeneration += Time.deltaTime;
            if(cooldownHeathRegeneration >= GameManager.Instance.globalParameter.HeathRegenerationCooldown)
            {
                cooldownHeathRegeneration = 0;
                heathCurrent += GameManager.Instance.globalParameter.HeathRegenerationValue;
                heathCurrent = Mathf.Clamp(heathCurrent, 0, stat.heathMax);
            }
        }
        else
        {
            cooldownHeathRegeneration = 0;
        }

        // On the frame canLay turns true, the entity lays once immediately.
        if (lastCanLay != stat.canLay && stat.canLay)
        {
            LayEntity();
            lastCanLay = stat.canLay;
        }

        if(stat.canLay)
        {
            // A zero timer means a lay just happened, or never has. A new random goal is then
            // drawn from LayCooldownRange.x to LayCooldownRange.y.
            if(cooldownForLaying == 0)
            {
                cooldownForLayingGoal = UnityEngine.Random.Range(GameManager.Instance.globalParameter.LayCooldownRange.x, GameManager.Instance.globalParameter.LayCooldownRange.y);
            }

            cooldownForLaying += Time.deltaTime;
            // Once the goal passes, the timer keeps running while hunger is above
            // HungerScoreToLay. The lay then happens on the first frame hunger is low enough.
            if (cooldownForLaying >= cooldownForLayingGoal && hungerScore <= GameManager.Instance.globalParameter.HungerScoreToLay)
            {
                LayEntity();
            }
        }

        // Static or carried entities stop here. They never react to fear, cheer, pick jobs or step
        // actions.
        if (lastSpeed == 0 || isCarried)
        {
            return;
        }

        var _entities = GetEntitiesOnRadius(GameManager.Instance.globalParameter.ScareRadius);
        Entity _entityToScare = null;
        // The first scary entity in overlap order is used, not the nearest. An entity counts as
        // scary if it is listed individually, its subtype is listed, or it is scary to all.
        for (int i = 0; i < _entities.Length; i++)
        {
            if (_entities[i] != this && (stat.scaryEntities.Contains(_entities[i]) || stat.scaryTypes.Contains(_entities[i].stat.subType) || _entities[i].stat.isScaryForAll))
            {
                _entityToScare = _entities[i];
                break;
            }
        }
        if (_entityToScare != null && currentAction != eEntityAction.flee)
        {
            ScaredBy(_entityToScare);
        }

        if (stat.canTalk && canCheersSocialAction && !IsOnVitalAction())
        {
            CheckCheerAction();
        }

        // isWaiting keeps this from restarting each frame. After 3 seconds the slot is released,
        // the entity resumes moving and currentAction returns to nothing.
        if(isOnStockage && !isWaiting)
        {   
            StopMovement();
            WaitingToNextAction(3, () =>
            {
                ActiveMovement();
                isOnStockage = false;
                currentAction = eEntityAction.nothing;
                myStockage.isFree = true;
                myStockage.entityOnMe = null;
                myStockage = null;
            });
        }

        // New goals are chosen only outside fight, eat and flee. An entity with lovers decides
        // normally only when fully starving (hunger 100), so starvation overrides following a
        // lover.
        if (!IsOnVitalAction() &&
            (loverEntities.Count == 0 || (loverEntities.Count > 0 && hungerScore >= 100)))
        {
            if (stat.needToEat && ratio_alimentation > ratio_job && ratio_alimentation > GameManager.Instance.globalParameter.StepAlimentationToSearchFood
                && currentAction != eEntityAction.goToEatEntity)
            {
                AlimentationAction();
            }
            // Runs after the feeding check in the same frame. If AlimentationAction did not pick
            // food and the entity is idle and off job actions, the job gets a turn.
            if (currentAction == eEntityAction.nothing && !IsOnJobAction() && stat.job != eEntityJob.nothing)
            {
                JobAction();
            }
        }
        else if(loverEntities.Count > 0 && currentAction != eEntityAction.followLoverEntity)
        {   
            SetJobTool();
            currentAction = eEntityAction.followLoverEntity;
        }

        DoCurrentAction();
    }

    private void LateUpdate() 
    {

        //// Walk animation
        // Walking is inferred from a change of position since the last frame, not from the
        // pathfinding velocity.
        animator.SetBool("isWalk", lastPosition != transform.position && !isCarried);
        if (animator.GetBool("isWalk") != isMoving)
        {
            isMoving = !isMoving;
            if (isMoving)
            {
                entitySoundManager.StartWalking();
            }
            else
            {
                entitySoundManager.StopWalking();
            }
        }

        // Trees re-check their grouping only after moving farther than TreeDistanceGroup from
        // where the last check happened.
        if(stat.subType == eEntityType.tree && Vector3.Distance(lastPositionGroup, transform.position) > GameManager.Instance.globalParameter.TreeDistanceGroup)
        {
            lastPositionGroup = transform.position;
            EntityManager.Instance.CheckTreeGroup(this);
        }
        
        RaycastHit _hit;
        // The entity is snapped onto layer 8 (the colliders that carry Ground components here)
        // with a ray from 12 units above, reaching 50 units down. Carried entities skip this
        // because they follow their carry point.
        if (!isCarried && Physics.Raycast(transform.position + Vector3.up * 12, Vector3.down, out _hit, 50, 1 << 8))
        {
            transform.position = new Vector3(transform.position.x, _hit.point.y, transform.position.z);
        }

        // Updated after the snap. The walk flag and the "did not move" checks in DoCurrentAction
        // then compare against the grounded position.
        lastPosition = transform.position;
    }
    #endregion

    #region Action functions

    #region Job

    private void JobAction()
    {
        Entity _targetEntity = null;
        switch (stat.job)
        {
            case eEntityJob.predator:
            case eEntityJob.herbivore:
            case eEntityJob.omnivore:
                // Feeding jobs hunt only above StepAlimentationToSearchFood. A rule-forced food
                // type is tried first, and the nearest job fight target within
                // RadiusToDetectJobEntity is the fallback.
                if (hungerScore > GameManager.Instance.globalParameter.StepAlimentationToSearchFood)
                {
                    if (stat.jobEntityToFight.Count > 0)
                    {
                        if(typeToEatForcedByRule != eEntityType.something)
                        {
                            _targetEntity = GetNearEntityWithSpecificType(typeToEatForcedByRule, GameManager.Instance.globalParameter.RadiusToDetectJobEntity);
                        }
                        if(typeToEatForcedByRule == eEntityType.something || (typeToEatForcedByRule != eEntityType.something && _targetEntity == null))
                        {
                            _targetEntity = GetNearEntityForJob(stat.jobEntityToFight, GameManager.Instance.globalParameter.RadiusToDetectJobEntity, true);
                        }
                        if(_targetEntity != null)
                        {
                            entityTarget = _targetEntity;
                            currentAction = eEntityAction.goToFightEntity;
                        }
                    }
                }
                break;
            case eEntityJob.lover:
                currentAction = eEntityAction.followLoverEntity;
                break;
            case eEntityJob.wander:
                currentAction = eEntityAction.nothing;
                break;
            case eEntityJob.lumberjack:
            case eEntityJob.hunter:
            case eEntityJob.gatherer:
                // An empty-handed worker prefers something to carry and otherwise something to
                // fight. A loaded worker heads to a stockage if one is available and otherwise
                // drops its load.
                if (stat.entityCarried == null)
                {
                    if (stat.jobEntityToStock.Count > 0)
                    {
                        // The availability check is passed as addChecker. When no stockage is
                        // free, GetNearEntityForJob returns null, and the worker falls through to
                        // fighting.
                        _targetEntity = GetNearEntityForJob(stat.jobEntityToStock, GameManager.Instance.globalParameter.RadiusToDetectJobEntity, Village.Instance != null && Village.Instance.CheckAvailableStockage());
                        if (_targetEntity != null)
                        {
                            entityTarget = _targetEntity;
                            currentAction = eEntityAction.goToCarryEntity;
                        }
                    }
                    if(_targetEntity == null && stat.jobEntityToFight.Count > 0)
                    {
                        _targetEntity = GetNearEntityForJob(stat.jobEntityToFight, GameManager.Instance.globalParameter.RadiusToDetectJobEntity, true);
                        if (_targetEntity != null)
                        {
                            entityTarget = _targetEntity;
                            currentAction = eEntityAction.goToFightEntity;
                        }
                    }
                }
                else if(Village.Instance != null && Village.Instance.CheckAvailableStockage())
                {
                    currentAction = eEntityAction.goToStockage;
                }
                else if(stat.entityCarried != null)
                {
                    DropObjectOnGround(stat.entityCarried);
                }
                break;
        }
    }

    #endregion

    #region Alimentation

    private void AlimentationAction()
    {
        Entity _targetEntity = null;
        if (typeToEatForcedByRule != eEntityType.something)
        {
            // For a forced food type, a matching carried entity is eaten immediately. Otherwise
            // the nearest entity of that type is searched for.
            if(stat.entityCarried == null || stat.entityCarried.stat.subType != typeToEatForcedByRule)
            {
                _targetEntity = GetNearEntityWithSpecificType(typeToEatForcedByRule, GameManager.Instance.globalParameter.RadiusToDetectFood);
            }
            else if(stat.entityCarried.stat.subType == typeToEatForcedByRule)
            {
                EatFood(stat.entityCarried);
                return;
            }
        }
        // The diet-based search runs when no type is forced, or when the forced type found
        // nothing.
        if(typeToEatForcedByRule == eEntityType.something || (typeToEatForcedByRule != eEntityType.something && _targetEntity == null))
        {
            switch (stat.alimentation)
            {
                case eEntityAlimentation.omnivorous:
                    if (stat.entityCarried != null)
                    {
                        // An omnivore eats carried food only when the food's mainType differs from
                        // its own.
                        if (stat.entityCarried.stat.isMeatFood || stat.entityCarried.stat.isVegetalFood)
                        {
                            if (stat.entityCarried.stat.mainType != stat.mainType || (stat.entityCarried.stat.mainType != stat.mainType && hungerScore <= 100))
                            {
                                EatFood(stat.entityCarried);
                                return;
                            }
                        }
                    }

                    var _meatFoodEntity = EntityManager.Instance.GetNearEntityMeatFood(this, GameManager.Instance.globalParameter.RadiusToDetectFood);
                    var _vegetalFoodEntity = EntityManager.Instance.GetNearEntityVegetalFood(this, GameManager.Instance.globalParameter.RadiusToDetectFood);
                    // Whichever of the nearest meat and nearest vegetal food is closer wins. A
                    // tie, or missing meat, picks the vegetal one, which may also be null.
                    if (_meatFoodEntity != null && (_vegetalFoodEntity == null || Vector3.Distance(transform.position, _meatFoodEntity.transform.position) < Vector3.Distance(transform.position, _vegetalFoodEntity.transform.position)))
                    {
                        _targetEntity = _meatFoodEntity;
                    }
                    else
                    {
                        _targetEntity = _vegetalFoodEntity;
                    }
                    break;
                case eEntityAlimentation.carnivorous:
                    // Carnivores consider only carried meat and the nearest meat food. Vegetarians
                    // below mirror this with vegetal food.
                    if (stat.entityCarried != null && stat.entityCarried.stat.isMeatFood)
                    {
                        if (stat.entityCarried.stat.mainType != stat.mainType || (stat.entityCarried.stat.mainType != stat.mainType && hungerScore <= 100))
                        {
                            EatFood(stat.entityCarried);
                            return;
                        }
                    }
                    _targetEntity = EntityManager.Instance.GetNearEntityMeatFood(this, GameManager.Instance.globalParameter.RadiusToDetectFood);
                    break;
                case eEntityAlimentation.vegetarian:
                    if (stat.entityCarried != null && stat.entityCarried.stat.isVegetalFood)
                    {
                        if (stat.entityCarried.stat.mainType != stat.mainType || (stat.entityCarried.stat.mainType != stat.mainType && hungerScore <= 100))
                        {
                            EatFood(stat.entityCarried);
                            return;
                        }
                    }
                    _targetEntity = EntityManager.Instance.GetNearEntityVegetalFood(this, GameManager.Instance.globalParameter.RadiusToDetectFood);
                    break;
            }
        }

        // Finding food only sets the target and state. Eating happens in DoCurrentAction when in
        // range.
        if (_targetEntity != null)
        {
            entityTarget = _targetEntity;
            currentAction = eEntityAction.goToEatEntity;
        }
    }
    #endregion

    private void OnUpdateCurrentAction()
    {
        // On every state change, a stopped path is resumed, the movement timer is reset and any
        // talk or flee particle is despawned before the new state's setup runs.
        aiPath.isStopped = false;
        cooldownActionMovement = 0;
        if (talkParticleTransform != null)
        {
            PoolManager.Instance.Despawn(talkParticleTransform);
            talkParticleTransform = null;
        }
        if (fleeParticleTransform != null)
        {
            PoolManager.Instance.Despawn(fleeParticleTransform);
            fleeParticleTransform = null;
        }

        switch (_currentAction)
        {
            case eEntityAction.nothing:
                StopWaiting();
                // A wander target is picked only when no destination is set. While the entity is
                // still heading somewhere, re-assigning nothing keeps its path.
                if (aiDestinationSetter.target == null)
                {
                    groundTarget = GetNearGroundTarget(GameManager.Instance.globalParameter.DisplacementMaxDistanceOnNothing);
                    if(groundTarget != null)
                    {
                        SetDestination(groundTarget.transform);
                    }
                    else
                    {
                        currentAction = eEntityAction.nothing;
                    }
                }
                break;
            case eEntityAction.goToEntity:
            case eEntityAction.goToFightEntity:
            case eEntityAction.goToCarryEntity:
            case eEntityAction.goToEatEntity:
                StopWaiting();
                groundTarget = null;
                // All four approach states simply path to entityTarget. DoCurrentAction decides
                // what happens on arrival.
                SetDestination(entityTarget.transform);
                break;
            case eEntityAction.fightEntity:
                // Guards against an entity targeting itself by falling back to nothing.
                if (agressiveEntityTarget == this || entityTarget == this)
                {
                    agressiveEntityTarget = null;
                    entityTarget = null;
                    currentAction = eEntityAction.nothing;
                }
                cooldownNoDamage = 0;
                groundTarget = null;
                if (entityTarget != null)
                {
                    LookAtEntity(entityTarget);
                }
                SetDestination(null);
                aiPath.isStopped = true;
                // Guarantees at least 0.5 seconds before the first hit of a new fight. For
                // example, 0.2 left on the timer becomes 0.5, while 0.8 is kept.
                if (cooldownOnFight < 0.5f)
                {
                    cooldownOnFight = 0.5f;
                }
                break;
            case eEntityAction.flee:
                if (agressiveEntityTarget == this)
                {
                    agressiveEntityTarget = null;
                    currentAction = eEntityAction.nothing;
                }

                // Without an aggressor there is nothing to flee from, so the rest of the flee
                // setup is skipped.
                if (agressiveEntityTarget == null)
                    return;

                cooldownNoDamage = 0;
                StopWaiting();
                // Picks a free ground spot within 10 units that lies farther from the aggressor
                // than the entity does, falling back to the ground underneath.
                groundTarget = GetGroundToFleeTarget(10);
                SetDestination(groundTarget.transform);
                entitySoundManager.Panic();

                fleeParticleTransform = PoolManager.Instance.SpawnFleeParticle(visualFeedbackParent);

                break;
            case eEntityAction.goToStockage:
                entityTarget = null;
                if (Village.Instance != null && Village.Instance.CheckAvailableStockage())
                {
                    stockageTarget = Village.Instance.GetFreeStockage(transform.position);
                    SetDestination(stockageTarget.transform);
                }
                else
                {
                    currentAction = eEntityAction.nothing;
                }
                break;
            case eEntityAction.followLoverEntity:
                // The nearest lover is chosen only once and kept until it is destroyed.
                if(loverEntityToFollow == null && loverEntities.Count > 0)
                {
                    loverEntityToFollow = GetNearEntityFromList(loverEntities);
                }

                if(loveParticle == null)
                {
                    loveParticle = PoolManager.Instance.SpawnLoveParticle(visualFeedbackParent, Vector3.up * 0.5f).GetComponent<ParticleSystem>();
                    loveParticle.Play();
                }

                if (loverEntityToFollow != null && loverEntityToFollow != this)
                {
                    SetDestination(loverEntityToFollow.transform);
                }
                else if(loverEntityToFollow == null)
                {
                    // Destroyed lovers compare equal to null in Unity and are pruned. With none
                    // left, the entity reverts to the wander job and its faded bouquet.
                    loverEntities.RemoveAll(x => x == null);
                    if (loverEntities.Count == 0)
                    {
                        stat.job = eEntityJob.wander;
                        SetJobTool();
                        currentAction = eEntityAction.nothing;
                    }
                }
                break;
        }
        lastCurrentAction = _currentAction;
    }

    private void DoCurrentAction()
    {
        cooldownActionMovement += Time.deltaTime;
        switch (currentAction)
        {
            case eEntityAction.nothing:
                if (aiDestinationSetter.target != null)
                {
                    // Arrival means within 1.55 times own scale (3.1 units at scale 2), or more
                    // than 7 seconds on the way. Either case waits 3 seconds and then re-assigns
                    // nothing to pick a new spot.
                    if((Vector3.Distance(transform.position, aiDestinationSetter.target.position) <= 1.55f * stat.scale) || cooldownActionMovement > 7f)
                    {
                        aiDestinationSetter.target = null;
                        groundTarget = null;
                        WaitingToNextAction(3f, () =>{
                            currentAction = eEntityAction.nothing;
                        });
                    }
                    else if (Vector3.Distance(transform.position, aiDestinationSetter.target.position) <= 5f && !DestinationTargetIsFree(aiDestinationSetter.target.position))
                    {
                        aiDestinationSetter.target = null;
                        groundTarget = null;
                        WaitingToNextAction(3f, () =>{
                            currentAction = eEntityAction.nothing;
                        });
                    }
                }

                break;
            case eEntityAction.flee:
                // The flee arrival radius is fixed at 1.55 and not scaled. After arriving or 7
                // seconds, the aggressor is forgotten and the entity rests 1 to 2 seconds.
                if (aiDestinationSetter.target != null && (Vector3.Distance(transform.position, aiDestinationSetter.target.position) <= 1.55f || cooldownActionMovement > 7f))
                {
                    if (fleeParticleTransform != null)
                    {
                        PoolManager.Instance.Despawn(fleeParticleTransform);
                        fleeParticleTransform = null;
                    }
                    agressiveEntityTarget = null;
                    groundTarget = null;
                    aiDestinationSetter.target = null;
                    WaitingToNextAction(UnityEngine.Random.Range(1f, 2f), () => {
                        currentAction = eEntityAction.nothing;
                    });
                }
                break;
            case eEntityAction.goToFightEntity:
                // A target that is carried, stocked or destroyed ends the approach.
                if (entityTarget != null && entityTarget.isCarried == false && entityTarget.isOnStockage == false)
                {
                    // Attack range scales with both sizes. MinAttackDistance 1, a target scale of
                    // 1.5 and an own scale of 2 give 3 units.
                    if (Vector3.Distance(transform.position, entityTarget.transform.position) <= (GameManager.Instance.globalParameter.MinAttackDistance * entityTarget.stat.scale) * stat.scale)
                    {
                        currentAction = eEntityAction.fightEntity;
                    }
                }
                else
                {
                    currentAction = eEntityAction.nothing;
                }
                break;
            case eEntityAction.fightEntity:
                if (entityTarget != null)
                {
                    LookAtEntity(entityTarget);

                    cooldownOnFight -= Time.deltaTime;
                    if (Vector3.Distance(transform.position, entityTarget.transform.position) <= (GameManager.Instance.globalParameter.MinAttackDistance * entityTarget.stat.scale) * stat.scale)
                    {
                        // One hit per second. Setting the target's agressiveEntityTarget lets its
                        // own Update see the health drop and, through TakeDamage, flee or fight
                        // back.
                        if (cooldownOnFight <= 0)
                        {
                            entitySoundManager.Fight();
                            entityTarget.agressiveEntityTarget = this;
                            entityTarget.heathCurrent -= stat.attackDamage;
                            cooldownOnFight = 1f;
                            if (entityTarget.heathCurrent <= 0)
                            {
                                LogManager.Instance.PrintLog(LogType.Fight, this, entityTarget);
                            }
                        }
                    }
                    else
                    {
                        currentAction = eEntityAction.goToFightEntity;
                    }
                }
                else if(isWaiting == false)
                {
                    WaitingToNextAction(0.5f, () => {
                        currentAction = eEntityAction.nothing;
                    });
                }
                break;
            case eEntityAction.goToCarryEntity:
                if (entityTarget != null && entityTarget.isCarried == false && entityTarget.isOnStockage == false && stat.entityCarried == null)
                {
                    // Pickup range is 0.8 times both scales. A wider 1.3 times range applies when
                    // the entity did not move since last frame, so a target blocking the path can
                    // still be reached.
                    if(Vector3.Distance(transform.position, entityTarget.transform.position) <= 0.8f * entityTarget.stat.scale * stat.scale || (transform.position == lastPosition && Vector3.Distance(transform.position, entityTarget.transform.position) <= 1.3f * entityTarget.stat.scale * stat.scale))
                    {
                        DoCarryEntity(entityTarget);
                        currentAction = eEntityAction.goToStockage;
                    }
                }
                else if(stat.entityCarried != null)
                {
                    // If the entity already holds something, it goes stocking only when that item
                    // is one of its stock targets.
                    if(stat.jobEntityToStock.Contains(stat.entityCarried))
                        currentAction = eEntityAction.goToStockage;
                    else
                        currentAction = eEntityAction.nothing;
                }
                else
                {
                    currentAction = eEntityAction.nothing;
                }
                break;
            case eEntityAction.goToStockage:
                if(aiDestinationSetter.target != null && stockageTarget != null && stockageTarget.isFree && stat.entityCarried != null)
                {
                    // The slot is claimed and the carried entity is given myStockage before
                    // DropObjectOnGround. The drop then places it at the stockage position instead
                    // of searching the ground.
                    if(Vector3.Distance(transform.position, aiDestinationSetter.target.position) <= 1)
                    {
                        stockageTarget.isFree = false;
                        stat.entityCarried.isOnStockage = true;
                        stat.entityCarried.myStockage = stockageTarget;
                        stat.entityCarried.myStockage.entityOnMe = stat.entityCarried;
                        DropObjectOnGround(stat.entityCarried);
                        stockageTarget = null;
                        currentAction = eEntityAction.nothing;
                    }
                }
                else
                {
                    // Without a valid free target, a new free stockage is requested. If none
                    // exists, the load is dropped once within 8 units of the current destination.
                    if (Village.Instance != null && Village.Instance.CheckAvailableStockage() && stat.entityCarried != null)
                    {
                        stockageTarget = Village.Instance.GetFreeStockage(transform.position);
                        SetDestination(stockageTarget.transform);
                    }
                    else if (Vector3.Distance(transform.position, aiDestinationSetter.target.position) <= 8f)
                    {
                        if (stat.entityCarried != null)
                        {
                            DropObjectOnGround(stat.entityCarried);
                        }
                        currentAction = eEntityAction.nothing;
                    }
                }
                break;
            case eEntityAction.goToEatEntity:
                if (entityTarget != null)
                {
                    // When someone else carries the food, the eater follows but halts within 3
                    // units instead of crowding the carrier.
                    if(entityTarget.isCarried && stat.entityCarried != entityTarget)
                    {
                        if(Vector3.Distance(transform.position, entityTarget.transform.position) <= 3)
                        {
                            SetDestination(null);
                        }
                        else
                        {
                            SetDestination(entityTarget.transform);
                        }
                    }  
                    else if(aiDestinationSetter.target != entityTarget.transform)
                    {
                        SetDestination(entityTarget.transform);
                    }

                    // Eating uses the same two ranges as pickup, and always succeeds when the
                    // eater itself carries the food.
                    if(Vector3.Distance(transform.position, entityTarget.transform.position) <= 0.8f * entityTarget.stat.scale * stat.scale || (transform.position == lastPosition && Vector3.Distance(transform.position, entityTarget.transform.position) <= 1.3f * entityTarget.stat.scale * stat.scale) || stat.entityCarried == entityTarget)
                    {
                        EatFood(entityTarget);
                    }
                }
                else if(isWaiting == false)
                {
                    currentAction = eEntityAction.nothing;
                }
                break;
            case eEntityAction.followLoverEntity:
                if (loverEntityToFollow != null && loverEntityToFollow != this)
                {
                    // There is a dead zone between 2 and 3 units. Following restarts at 3 or more,
                    // stops at 2 or less, and between those the current path is kept.
                    if(aiDestinationSetter.target != loverEntityToFollow.transform && Vector3.Distance(transform.position, loverEntityToFollow.transform.position) >= 3)
                    {
                        SetDestination(loverEntityToFollow.transform);
                    }
                    else if(Vector3.Distance(transform.position, loverEntityToFollow.transform.position) <= 2)
                    {
                        SetDestination(null);
                    }
                }
                else if(loverEntityToFollow == null)
                {
                    loverEntities.RemoveAll(x => x == null);
                    if (loverEntities.Count == 0)
                    {
                        stat.job = eEntityJob.wander;
                        SetJobTool();
                        currentAction = eEntityAction.nothing;
                    }
                }
                break;
        }
    }

    public void LoveWithEntity(Entity[] entitiesToLove)
    {
        // Replaces the lover list and sets the lover job. Update then switches to following while
        // the list is not empty.
        loverEntities = entitiesToLove.ToList();
        stat.job = eEntityJob.lover;
    }

    private Entity GetNearEntity(float radius)
    {
        var _entities = Physics.OverlapSphere(transform.position, radius, 1 << 9);
        float _shorterDistance = 500;
        Collider _closerEntity = null;

        for (int i = 0; i < _entities.Length; i++)
        {
            if (Vector3.Distance(transform.position, _entities[i].transform.position) < _shorterDistance)
            {
                _shorterDistance = Vector3.Distance(transform.position, _entities[i].transform.position);
                _closerEntity = _entities[i];
            }
        }

        return _closerEntity.GetComponent<Entity>();
    }

    /// <summary>
    /// Returns the nearest list entry other than this entity that is closer than 500 units, or null
    /// when there is none.
    /// </summary>
    private Entity GetNearEntityFromList(List<Entity> entities, bool canReturnThis = false)
    {
        float _shorterDistance = 500;
        Entity _closerEntity = null;

        for (int i = 0; i < entities.Count; i++)
        {
            if (canReturnThis || (!canReturnThis && entities[i] != this))
            {
                if (Vector3.Distance(transform.position, entities[i].transform.position) < _shorterDistance && entities[i] != this)
                {
                    _shorterDistance = Vector3.Distance(transform.position, entities[i].transform.position);
                    _closerEntity = entities[i];
                }
            }
        }
        return _closerEntity;
    }

    /// <summary>
    /// Searches every entity of the type registered with EntityManager. It excludes this entity and
    /// anything 500 units or more away.
    /// </summary>
    private Entity GetNearEntityWithSpecificType(eEntityType type, float radius)
    {
        var _entitiesWithSpecificType = EntityManager.Instance.GetEntityWithSpecificType(type);

        float _shorterDistance = 500;
        Entity _closerEntity = null;

        for (int i = 0; i < _entitiesWithSpecificType.Count; i++)
        {
            if (Vector3.Distance(transform.position, _entitiesWithSpecificType[i].transform.position) < _shorterDistance && _entitiesWithSpecificType[i] != this)
            {
                _shorterDistance = Vector3.Distance(transform.position, _entitiesWithSpecificType[i].transform.position);
                _closerEntity = _entitiesWithSpecificType[i];
            }
        }
        return _closerEntity;
    }

    /// <summary>
    /// An entry qualifies only if it is within radius, not stocked or carried, not scary in any of
    /// the three ways, and not this entity. addChecker false rejects every entry.
    /// </summary>
    private Entity GetNearEntityForJob(List<Entity> entityList, float radius, bool addChecker = true)
    {
        float _shorterDistance = 500;
        Entity _closerEntity = null;

        for (int i = 0; i < entityList.Count; i++)
        {
            if (Vector3.Distance(transform.position, entityList[i].transform.position) < radius
            && !entityList[i].isOnStockage && !entityList[i].isCarried
            && !entityList[i].stat.isScaryForAll
            && !this.stat.scaryEntities.Contains(entityList[i]) && !stat.scaryTypes.Contains(entityList[i].stat.subType)
            && addChecker
                && Vector3.Distance(transform.position, entityList[i].transform.position) < _shorterDistance && entityList[i] != this)
            {
                _shorterDistance = Vector3.Distance(transform.position, entityList[i].transform.position);
                _closerEntity = entityList[i];
            }
        }
        return _closerEntity;
    }

    private Entity[] GetEntitiesOnRadius(float radius)
    {
        // Layer 9 holds entity colliders. Each hit is mapped to its Entity component by index.
        var _entities = Physics.OverlapSphere(transform.position, radius, 1 << 9);

        Entity[] _entityReturned = new Entity[_entities.Length];

        for (int i = 0; i < _entities.Length; i++)
        {
            _entityReturned[i] = _entities[i].GetComponent<Entity>();
        }

        return _entityReturned;
    }

    private void DoLookAtEntity(Entity entityToLookAt)
    {
        transform.DOLookAt(entityToLookAt.transform.position, 0.3f, AxisConstraint.Y);
    }
    private void LookAtEntity(Entity entityToLookAt)
    {
        transform.LookAt(entityToLookAt.transform, Vector3.up);
    }

    private Ground GetNearGroundTarget(float radius)
    {
        var _grounds = Physics.OverlapSphere(transform.position, radius, 1 << 8);
 
        // Up to 100 random picks, which may repeat, among ground colliders in radius. The first
        // free one is used, and the ground directly below is the fallback.
        for(int i = 0; i < 100; i++)
        {
            int _index = UnityEngine.Random.Range(0, _grounds.Length);
            if(DestinationTargetIsFree(_grounds[_index].transform.position))
            {
                return _grounds[_index].GetComponent<Ground>();
            }
        }

        return Physics.RaycastAll(transform.position + Vector3.up, Vector3.down, 2f, 1 << 8)[0].collider.GetComponent<Ground>();
    }

    private Ground GetNearGroundTargetFromPosition(Vector3 position)
    {
        var _grounds = Physics.OverlapSphere(position, 5, 1 << 8);

        if (_grounds != null && _grounds.Length > 0)
        {
            for (int i = 0; i < 100; i++)
            {
                int _index = UnityEngine.Random.Range(0, _grounds.Length);
                if (DestinationTargetIsFree(_grounds[_index].transform.position))
                {
                    return _grounds[_index].GetComponent<Ground>();
                }
            }
        }

        return Physics.RaycastAll(transform.position + Vector3.up, Vector3.down, 2f, 1 << 8)[0].collider.GetComponent<Ground>();
    }

    private bool DestinationTargetIsFree(Vector3 position)
    {
        // Casts 2 units upward from 1 below the point against layers 8 and 0. Any hit counts as
        // occupied.
        return !Physics.Raycast(position + Vector3.down, Vector3.up, 2, (1 << 8) | 1);
    }

    private Ground GetGroundToFleeTarget(float radius)
    {
        var _grounds = Physics.OverlapSphere(transform.position, radius, 1 << 8);

        Transform _transformReturned = transform;

        // Thirty random samples. A sample replaces the current best when nothing on layers 9 or 0
        // sits on it and it is farther from the aggressor than the best so far, which starts as
        // the entity's own position. With the aggressor 4 units away, a sample 7 away is kept and
        // a later one 6 away is ignored.
        for (int i = 0; i < 30; i++)
        {
            int _index = UnityEngine.Random.Range(0, _grounds.Length);
            if (!Physics.Raycast(_grounds[_index].transform.position + Vector3.down, Vector3.up, 2, (1 << 9) | 1) && Vector3.Distance(_grounds[_index].transform.position, agressiveEntityTarget.transform.position) > Vector3.Distance(_transformReturned.position, agressiveEntityTarget.transform.position))
            {
                _transformReturned = _grounds[_index].transform;
            }
        }

        if (_transformReturned != transform)
        {
            return _transformReturned.GetComponent<Ground>();
        }
        return Physics.RaycastAll(transform.position + Vector3.up, Vector3.down, 2, 1 << 8)[0].collider.GetComponent<Ground>();
    }

    private void SetDestination(Transform target)
    {
        // Does nothing for entities that cannot move or when the target is unchanged. Otherwise it
        // replans at once and leaves the stockage flag off.
        if (stat.moveSpeed <= 0 || target == aiDestinationSetter.target)
            return;

        aiDestinationSetter.target = target;
        aiPath.SearchPath();
        isOnStockage = false;
    }
    #region Action

    /// <summary>
    /// Any current load is dropped first, so an entity holds at most one carried entity. Taking an
    /// entity off a stockage frees that slot.
    /// </summary>
    public void DoCarryEntity(Entity entityToCarry)
    {
        if(stat.entityCarried != null)
        {
            DropObjectOnGround(stat.entityCarried);
        }

        stat.entityCarried = entityToCarry;
        stat.entityCarried.transform.SetParent(carryObjectParent);
        stat.entityCarried.transform.localPosition = Vector3.zero;
        stat.entityCarried.transform.localRotation = Quaternion.identity;
        stat.entityCarried.isCarried = true;
        if(stat.entityCarried.isOnStockage)
        {
            stat.entityCarried.myStockage.isFree = true;
            stat.entityCarried.myStockage.entityOnMe = null;
            stat.entityCarried.myStockage = null;
            stat.entityCarried.isOnStockage = false;
        }
    }

    public Entity DoTransformOnEntity(Entity entityToTransform, bool dataTransmission = true)
    {
        // A fresh instance of the template's subtype replaces this entity, using the setup's
        // subtype when the stat says nothing. The rules list is shared by reference, and the old
        // object is destroyed after a rescan if it was blocking the graph.
        entityToTransform = EntityManager.Instance.SpawnNewEntity(entityToTransform.stat.subType != eEntityType.nothing ? entityToTransform.stat.subType : entityToTransform.entityStatSetup.entityStat.subType, transform.position, transform.rotation, null, true);

        if(dataTransmission)
        {
            TransmissionDataToEntity(entityToTransform);
        }
        entityToTransform.transform.SetParent(EntityManager.Instance.transform);
        entityToTransform.transform.position = transform.position;
        entityToTransform.transform.rotation = transform.rotation;
        entityToTransform.referencedInRules = referencedInRules;

        if(this.obstacleColliderObject.activeInHierarchy)
        {
            UpdateAstarPath.Instance.ApplyNewScan();
        }
        
        Destroy(gameObject);
        return entityToTransform;
    }

    #endregion


    #region Take Damage
    public void TakeDamage()
    {
        cooldownNoDamage = 0;
        // A mobile entity with a known aggressor flees or fights back with equal odds, since
        // Random.Range(0, 2) yields 0 or 1.
        if(agressiveEntityTarget != null && lastSpeed > 0)
        {
            if(UnityEngine.Random.Range(0, 2) == 0)
            {
                currentAction = eEntityAction.flee;
            }
            else
            {
                entityTarget = agressiveEntityTarget;
                currentAction = eEntityAction.goToFightEntity;
            }
        }

        for(int i = 0; i < meshRenderers.Length; i++)
        {
            // Colour and alpha are reset to base before the From() tweens start. A second hit
            // during the flash then still tweens back to the true base colour rather than a partly
            // red one.
            meshRenderers[i].material.SetColor("_Color", baseColorsMainOnMeshRenderers[i]);
            meshRenderers[i].material.SetFloat("_TextureAlpha", 1);
            meshRenderers[i].material.DOColor(Color.red, "_Color", 0.5f).From();
            meshRenderers[i].material.DOFloat(0, "_TextureAlpha", 0.5f).From();
        }
    }
    #endregion

    #region Alimentation
    private void EatFood(Entity entityToEat)
    {
        entitySoundManager.Eat();
        // Eating fully resets hunger, kills the food and restores a job that starvation had
        // overridden.
        hungerScore = 0f;
        entityToEat.DoKill();
        if (stat.job != lastJob)
        {
            stat.job = lastJob;
            EntityManager.Instance.RemoveToManager(this);
            stat.jobEntityToFight = new List<Entity>();
            stat.jobEntityToStock = new List<Entity>();
            EntityManager.Instance.AddToManager(this);
        }

        // Each eaten berry has a BushSpawnChance chance to schedule a sprout at the eater's
        // position after BushSpawnCooldown.
        if(entityToEat.stat.subType == eEntityType.berry && UnityEngine.Random.Range(0f, 1f) <= GameManager.Instance.globalParameter.BushSpawnChance)
        {
            StartCoroutine(CooldownSpawnSproutBushCoco());
        }

        WaitingToNextAction(1f, () =>
        {
            currentAction = eEntityAction.nothing;
        });
    }
    #endregion

    #region Something

    [ContextMenu("Lay Entity")]
    public void LayEntity()
    {
        // Resetting the timer to 0 makes the next Update draw a new lay goal. The lay template is
        // spawned as a new instance and frozen briefly by DoLaySpawnEffect.
        cooldownForLaying = 0f;
        DropObjectOnGround(stat.entityToLay, false, true);
    }

    public void ScaredBy(Entity _entity)
    {
        // A scared layer may also lay, but only if MinimumTimeBetweenLays has passed since its
        // last lay and the LaysWhenScaredChance roll succeeds.
        if (stat.canLay && cooldownForLaying > GameManager.Instance.globalParameter.MinimumTimeBetweenLays && UnityEngine.Random.Range(0f, 1f) <= GameManager.Instance.globalParameter.LaysWhenScaredChance)
        {
            LayEntity();
        }
        agressiveEntityTarget = _entity;
        currentAction = eEntityAction.flee;
        PoolManager.Instance.SpawnScaredParticle(visualFeedbackParent);
    }

    /// <summary>
    /// Vital actions block new job and feeding decisions and cheering.
    /// </summary>
    public bool IsOnVitalAction()
    {
        return currentAction == eEntityAction.fightEntity 
            || currentAction == eEntityAction.goToEatEntity 
            || currentAction == eEntityAction.flee;
    }

    /// <summary>
    /// Job actions keep JobAction from replacing an errand already in progress.
    /// </summary>
    public bool IsOnJobAction()
    {
        return currentAction == eEntityAction.goToStockage 
            || currentAction == eEntityAction.goToFightEntity 
            || currentAction == eEntityAction.goToCarryEntity 
            || currentAction == eEntityAction.fightEntity;
    }

    [ContextMenu("Kill Entity")]
    public void DoKill()
    {
        Death();
    }

    private void Death()
    {
        if(isDead)
        {
            return;
        }

        if(cooldownInterface != null)
        {
            PoolManager.Instance.Despawn(cooldownInterface.transform);
            cooldownInterface = null;
        }

        // The model is hidden at once, while the object itself stays alive until DropAllStuff
        // finishes spawning over the next frames.
        isDead = true;
        modelParent.gameObject.SetActive(false);
        StartCoroutine(DropAllStuff());
        // The stockage is released here unless a death spawn takes it over: when the spawn chosen by
        // onFire exists and data is transmitted, TransmissionDataToEntity hands it the slot instead.
        if (myStockage != null && !(stat.transmissionDataToSpawnedEntityOnDeath && (stat.onFire ? stat.spawnedEntityOnDeathBurned : stat.spawnedEntityOnDeath) != null))
        {
            myStockage.isFree = true;
            myStockage.entityOnMe = null;
        }

        PoolManager.Instance.SpawnDeathParticle(transform.position);
    }

    IEnumerator DropAllStuff()
    {
        // One item is dropped per frame. The death spawn uses the burned variant when on fire, and
        // carried and dropped items inherit the fire state.
        if(!stat.onFire && stat.spawnedEntityOnDeath != null)
        {
            DropObjectOnGround(stat.spawnedEntityOnDeath, true);
            yield return null;
        }
        else if(stat.onFire && stat.spawnedEntityOnDeathBurned != null)
        {
            DropObjectOnGround(stat.spawnedEntityOnDeathBurned, true).stat.onFire = true;
            yield return null;
        }
        
        if (stat.entityCarried != null)
        {
            DropObjectOnGround(stat.entityCarried).stat.onFire = stat.onFire;
            yield return null;
        }

        for (int i = 0; i < stat.entitiesDroppedOnDeath.Count; i++)
        {
            DropObjectOnGround(stat.entitiesDroppedOnDeath[i]).stat.onFire = stat.onFire;
            yield return null;
        }

        // The graph is rescanned before destruction only if this entity was acting as an obstacle.
        if (this.obstacleColliderObject.activeInHierarchy)
        {
            UpdateAstarPath.Instance.ApplyNewScan();
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Places an entity on the ground next to this one. An inactive (template) entity is first
    /// replaced by a freshly spawned instance of its subtype, so callers use the returned entity
    /// rather than the argument reference afterwards.
    /// </summary>
    private Entity DropObjectOnGround(Entity entityToDrop, bool transmissionData = false, bool isLay = false)
    {
        if (entityToDrop == null)
        {
            return entityToDrop;
        }

        // Dropping the carried entity clears the link on both sides first. Its isCarried setter
        // turns its movement back on.
        if (entityToDrop == stat.entityCarried) { stat.entityCarried = null; entityToDrop.isCarried = false; }

        if (!entityToDrop.gameObject.activeInHierarchy)
        {
            entityToDrop = EntityManager.Instance.SpawnNewEntity(entityToDrop.stat.subType != eEntityType.nothing ? entityToDrop.stat.subType : entityToDrop.entityStatSetup.entityStat.subType, transform.position, transform.rotation, null, true);
        }
        entityToDrop.gameObject.SetActive(true);
        entityToDrop.transform.SetParent(EntityManager.Instance.transform);

        List<Entity> _collidedEntities = new List<Entity>();
        // Collects every entity on layer 9, triggers included, under this entity's position.
        foreach (var _hit in Physics.RaycastAll(transform.position + Vector3.up, Vector3.down, 5f, 1 << 9, QueryTriggerInteraction.Collide))
        {
            _collidedEntities.Add(_hit.collider.GetComponent<Entity>());
        }

        if (entityToDrop.myStockage == null)
        {
            bool _enabledDrop = false;
            for (int i = 0; i < _collidedEntities.Count; i++)
            {
                // The spot is usable only if every entity found is moving, is the dropped entity
                // itself, or is this entity while static. An empty list leaves the flag false and
                // sends the drop to the neighbouring cells.
                if ((_collidedEntities[i] == this && _collidedEntities[i].stat.moveSpeed == 0)
                || (_collidedEntities[i] == entityToDrop || _collidedEntities[i].stat.moveSpeed > 0))
                {
                    _enabledDrop = true;
                }
                else
                {
                    _enabledDrop = false;
                    break;
                }
            }
            if (_enabledDrop)
            {
                entityToDrop.transform.position = new Vector3(entityToDrop.transform.position.x, transform.position.y, entityToDrop.transform.position.z);
            }
            else
            {
                bool _dropApplyed = false;
                List<Vector3> _dropingPosition = new List<Vector3>();
                _dropingPosition.Add(new Vector3(-1, 0, 1));
                _dropingPosition.Add(new Vector3(0, 0, 1));
                _dropingPosition.Add(new Vector3(1, 0, 1));
                _dropingPosition.Add(new Vector3(-1, 0, -1));
                _dropingPosition.Add(new Vector3(0, 0, -1));
                _dropingPosition.Add(new Vector3(1, 0, -1));
                _dropingPosition.Add(new Vector3(-1, 0, 0));
                _dropingPosition.Add(new Vector3(1, 0, 0));

                // The eight neighbouring offsets are passed through Shuffle and tried in the
                // resulting order. The first one with no layer 9 hit is used.
                _dropingPosition.Shuffle();

                for (int i = 0; i < _dropingPosition.Count; i++)
                {
                    if (Physics.RaycastAll(transform.position + Vector3.up + _dropingPosition[i], Vector3.down, 5f, 1 << 9, QueryTriggerInteraction.Collide).Length == 0)
                    {
                        entityToDrop.transform.position = new Vector3(entityToDrop.transform.position.x + _dropingPosition[i].x, transform.position.y, entityToDrop.transform.position.z + _dropingPosition[i].z);
                        _dropApplyed = true;
                        break;
                    }
                }
                
                // With no free cell, the dropped entity is destroyed. The returned reference then
                // points at a destroyed object.
                if(!_dropApplyed)
                {
                    Destroy(entityToDrop.gameObject);
                    return entityToDrop;
                }
            }
        }
        else
        {
            entityToDrop.transform.position = entityToDrop.myStockage.transform.position;
        }

        // Data is passed on only for death spawns, and only when the stat allows transmission.
        if (transmissionData && stat.transmissionDataToSpawnedEntityOnDeath)
        {
            TransmissionDataToEntity(entityToDrop);
        }
        if(isLay)
        {
            entityToDrop.DoLaySpawnEffect();
        }
        return entityToDrop;
    }

    private void TransmissionDataToEntity(Entity entityToTransmiss)
    {
        // The new entity gets this entity's id and stockage slot. The slot's entityOnMe is pointed
        // at it, so Death does not free the slot.
        entityToTransmiss.stat = stat.Transmission(entityToTransmiss.stat);
        entityToTransmiss.id = id;
        entityToTransmiss.myStockage = myStockage;
        if (myStockage != null)
            entityToTransmiss.myStockage.entityOnMe = entityToTransmiss;
        entityToTransmiss.isOnStockage = isOnStockage;
        // The rescan is done here directly, so the receiver's own StopMovement does not trigger a
        // second one.
        entityToTransmiss.canUpdateAstarPathfinding = false;
        UpdateAstarPath.Instance.ApplyNewScan();
        // Keeps the info display on the replacement entity. If the camera was locked, it follows
        // the replacement.
        if (isSelected)
        {
            EntityInfoDisplay.Instance.Enable(entityToTransmiss, entityToTransmiss.selectionEntity.infoDisplayParent, true);
            if (EntityInfoDisplay.Instance.isLocked)
                EntityInfoDisplay.Instance.CameraConstraintOnEntity();
            isSelected = false;
        }
    }


    #endregion

    #region Waiting

    IEnumerator WaitingToNextActionIEnum(float duration, System.Action action)
    {
        isWaiting = true;
        cooldownWaiting = duration;
        
        // Elapsed time is measured with Time.time. cooldownWaiting is only a countdown shown in
        // the inspector.
        float startTimer = Time.time;
        while (Time.time - startTimer < duration)
        {
            cooldownWaiting -= Time.deltaTime;
            yield return null;
        }

        // The flags are cleared before the callback, so the callback may start another wait.
        waitingToNextActionCoroutine = null;
        isWaiting = false;

        action();
    }

    /// <summary>
    /// Cancels the pending wait without running its callback.
    /// </summary>
    public void StopWaiting()
    {
        if(isWaiting)
        {
            if (waitingToNextActionCoroutine != null)
            {
                StopCoroutine(waitingToNextActionCoroutine);
            }

            isWaiting = false;
            cooldownWaiting = 0;
        }
    }

    public void WaitingToNextAction(float time, System.Action action)
    {
        // Only one wait runs at a time. A request made during a wait is dropped along with its
        // callback.
        if (isWaiting)
        {
            return;
        }

        waitingToNextActionCoroutine = WaitingToNextActionIEnum(time, action);
        StartCoroutine(waitingToNextActionCoroutine);
    }
    #endregion

    void CheckCheerAction()
    {
        if (!stat.canTalk || !canCheersSocialAction)
            return;

        var _entities = Physics.OverlapSphere(transform.position, GameManager.Instance.globalParameter.SocialProximityRadius, 1 << 9);
        // Each nearby talker found this frame plays the cheer and starts its own cooldown.
        // canCheersSocialAction then blocks cheering until the cooldowns end.
        for (int i = 0; i < _entities.Length; i++)
        {
            if (_entities[i].GetComponent<Entity>() != this && _entities[i].GetComponent<Entity>().stat.canTalk)
            {
                PoolManager.Instance.SpawnCheerParticle(visualFeedbackParent);
                entitySoundManager.Cheers();
                StartCoroutine(CheersCooldown());
            }
        }
    }

    // Epic timer transformation 
    IEnumerator TransformationCooldown()
    {
        // The hidden timer counts unscaled frames of deltaTime and is abandoned on death. The
        // visible variant shows a cooldown interface and transforms once it reports ended.
        if (!stat.showTransformationCooldown)
        {
            float _cooldown = 0;
            while (_cooldown < stat.transformationTimer)
            {
                if (isDead)
                    yield break;
                _cooldown += Time.deltaTime;
                yield return null;
            }
            DoTransformOnEntity(stat.transformationEntityAferTimer);
        }
        else
        {
            cooldownInterface = PoolManager.Instance.SpawnCooldownInterface(selectionEntity.infoDisplayParent, stat.transformationTimer, true);
            while (isDead || !cooldownInterface.ended)
            {
                yield return null;
            }
            PoolManager.Instance.Despawn(cooldownInterface.transform);
            DoTransformOnEntity(stat.transformationEntityAferTimer);
        }
    }

    /// <summary>
    /// Blocks cheering for SocialCheerDurationCooldown seconds.
    /// </summary>
    IEnumerator CheersCooldown()
    {
        canCheersSocialAction = false;
        yield return new WaitForSeconds(GameManager.Instance.globalParameter.SocialCheerDurationCooldown);
        canCheersSocialAction = true;
    }

    IEnumerator CooldownSpawnSproutBushCoco()
    {
        float spawnCooldown = 0;
        // The sprout appears where the eater stands when the cooldown ends. The coroutine stops
        // silently if the eater dies first.
        while (spawnCooldown < GameManager.Instance.globalParameter.BushSpawnCooldown)
        {
            if (isDead)
                yield break;
            spawnCooldown += Time.deltaTime;
            yield return null;
        }
        EntityManager.Instance.SpawnNewEntity(eEntityType.sproutBushBerry, this.transform.position, Quaternion.identity, null, true);
    }
    #endregion
}
