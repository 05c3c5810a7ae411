/*
 * Places a hazard on the tile under its position and, once activated, either starts it at once or
 * queues a TurnTrigger that starts it after a turn delay, optionally after a bomb charge tween.
 * Starting plays start feedback on the centre or on every area tile and counts the pending impacts
 * in impactSent. Each impact damages whatever is on the tile, dissipates darkness, and hits or
 * creates covers. When the count runs out, the danger markers are cleared, the code waits for hurt
 * animations to end, then finishes this hazard's turn and may destroy the hazard. Entities inside
 * a start-turn hazard take damage through the same protection check as impacts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Attack;
using DG.Tweening;
using Renrovio;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;

public class Hazard : MonoBehaviour, ITargetableEntity
{
    /// <summary>
    /// When set, the hazard destroys itself after the last impact of a run, through KillHazard.
    /// </summary>
    public bool destroyAfterTrigger;
    /// <summary>
    /// Together with triggered, this makes ActivateHazard ignore any activation after the first.
    /// </summary>
    public bool oneTriggerAtATime;

    public HazardTriggerType triggerType;
    /// <summary>
    /// Passed as the TurnTrigger delay; a value of 1 or less also makes the hazard dangerous as
    /// soon as it is activated.
    /// </summary>
    public int turnDelays = 1;
    public int delayedOrderInPhase;
    
    public bool startDangerous;
    public bool startActive;
    
    public bool doesDamage;
    public int damage;
    public string damageType;

    /// <summary>
    /// When set, units with isAlly take damageOnPlayer instead of damage (see GetDamageOnTarget).
    /// </summary>
    public bool overrideDamageOnPlayer;
    public int damageOnPlayer;

    public bool canDamageCovers;
    /// <summary>
    /// Impacts on tiles with no entity, cover or unique trigger spawn coverSpawnPrefab there; this
    /// also flags the area as possibly unwalkable while a delayed trigger is pending.
    /// </summary>
    public bool createCoversWhereNoDamage;

    public AIBehavior.AOEShape aoeShape;
    public int aoeRadius;

    public bool hasInfoBox;

    public bool spawnEntity;
    public int entityCount;
    public Unit entityPrefab;
    public bool spawnAsBones;

    public UnityEvent OnHazardBecomesDangerous;
    public UnityEvent OnHazardStart;
    public UnityEvent OnElementTouch;
    public UnityEvent OnElementDamage;
    public UnityEvent OnElementMiss;
    public UnityEvent<Tile> OnCreateCover;

    public EventTrigger trigger;
    
    public GameObject bomb;
    public GameObject dangerousPrefab;
    public GameObject hazardStartPrefab;
    public bool hazardStartPrefabOnlyInCenterTile;
    public bool hazardStartPrefabHasAnimEventImpact;
    public GameObject hazardImpactPrefab;

    public GameObject coverSpawnPrefab;

    public bool editState;
    
    public bool isDangerous;
    /// <summary>
    /// Set by ActivateHazard; with oneTriggerAtATime it blocks further activations.
    /// </summary>
    public bool triggered;
    /// <summary>
    /// Pending impacts: raised when start feedback is scheduled and lowered by each OnVFXImpact;
    /// reaching zero ends the run.
    /// </summary>
    public int impactSent;
    /// <summary>
    /// Markers shown by SetDangerous, drawn from a shared pool on Managers.B, hidden and cleared in
    /// OnAllVFXImpact.
    /// </summary>
    public List<GameObject> dangerousFeedbackInstances;
    public Tile tile;
    public bool initialized;
    public TurnTrigger delayedTrigger;
    public HazardInfoBox infoBox;
    
    /// <summary>
    /// Guards StartHazard so the bomb path and direct triggers cannot run the damage twice.
    /// </summary>
    private bool hazardStarted;

    public void BakeTileArea()
    {
        trigger.BakeTileArea();
    }

    /// <summary>
    /// Area is computed fresh from tile and aoeRadius on each call, so it follows any change to
    /// either field; an unknown shape throws.
    /// </summary>
    public List<Tile> GetHazardAOE()
    {
        return aoeShape switch
        {
            AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(tile, aoeRadius),
            AIBehavior.AOEShape.Circle => GeometryUtils.Circle(tile, aoeRadius),
            AIBehavior.AOEShape.Square => GeometryUtils.Square(tile, aoeRadius),
            AIBehavior.AOEShape.Cross => GeometryUtils.Cross(tile, aoeRadius),
            AIBehavior.AOEShape.X => GeometryUtils.XShape(tile, aoeRadius),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    public void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Runs once, guarded by initialized, so other code can call it before Start does. Position
    /// (3.4, 0, 6.6) rounds to grid cell (3, 7).
    /// </summary>
    public void Initialize()
    {
        if (initialized) return;
        initialized = true;
        
        tile = Managers.B.grid.Get(new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));
        tile.currentHazards.Add(this);
        dangerousFeedbackInstances = new List<GameObject>();

        Managers.B.hazards.Add(this);
        
        if (hasInfoBox)
        {
            // The info box is parented under the UI holder rather than this object, so KillHazard
            // has to destroy it separately.
            infoBox = Instantiate(Managers.B.data.hazardInfoBoxPrefab, transform.position, Quaternion.identity, Managers.UI.enemyUIHolder).GetComponent<HazardInfoBox>();
            infoBox?.Init(this);
        }

        // Activation runs before startDangerous, and a delayed trigger with turnDelays of 1 or
        // less already calls SetDangerous; the isDangerous guard turns the second call into a
        // no-op.
        if (startActive)
        {
            ActivateHazard();
        }

        if (startDangerous)
        {
            SetDangerous();
        }
    }

    public void OnDestroy()
    {
        tile.currentHazards.Remove(this);
        // Null-conditional because the board manager may already be gone during teardown.
        Managers.B?.hazards.Remove(this);
    }

    public void KillHazard()
    {
        infoBox?.Disable();
        
        if (infoBox) Destroy(infoBox.gameObject);
        Destroy(gameObject);
    }

    public void ActivateHazard()
    {
        // InstantTrigger starts now and DelayedTrigger queues a TurnTrigger; other trigger types
        // only set triggered here.
        if (triggered && oneTriggerAtATime) return;
        triggered = true;
        
        switch (triggerType)
        {
            case HazardTriggerType.InstantTrigger:
                StartHazard();
                break;
            case HazardTriggerType.DelayedTrigger:
                
                
                if (createCoversWhereNoDamage)
                {
                    GetHazardAOE().ForEach(t =>
                    {
                        // CreateCover clears this flag again on any tile that actually gets a
                        // cover.
                        t.couldBeNotWalkableNextTurn = true;
                    });
                }
                
                delayedTrigger = new TurnTrigger
                {
                    orderInPhase = delayedOrderInPhase,
                    delay = turnDelays,
                    hazard = this,
                    crashContext = "hazard trigger : " + name
                };

                if (turnDelays <= 1) 
                {
                    SetDangerous();
                }
                
                infoBox?.SetDelay();
                infoBox?.SetNextAction();
                infoBox?.SetPrecisionPercent(Managers.CONTROLS.hoveredTileInRange);

                // With a bomb, the trigger runs the charge tween first, which then calls
                // StartHazard; without one, StartHazard runs directly.
                if (bomb != null)
                {
                    delayedTrigger.onTrigger += ChargingExplosion;
                }
                else
                {
                    delayedTrigger.onTrigger += StartHazard;
                }
                
                // Refreshes the info box's countdown at each turn start while the trigger waits.
                delayedTrigger.onTurnStart += OnDelayChanged;
                Managers.U.triggersNextTurn.Add(delayedTrigger);
                break;
        }
    }

    public void OnStartTurnInside(IDamageableEntity entity)
    {
        // Unlike ElementTouch, a zero damage amount returns before OnElementTouch fires and before
        // any protection is consumed.
        if (triggerType != HazardTriggerType.TriggerOnStartTurnInside) return;
        
        EntityHit.Damage d = new(
            GetDamageOnTarget(entity),
            AttackUtils.DamageSource.Hazard,
            damageType
        );
        
        if (d.amount == 0) return;
        OnElementTouch.Invoke();
        
        EntityHit hit = new (null, entity, HitResult.Successful, false, ListUtils.ToSingletonList(d));
        
        (hit.target as Unit)?.OnTakeDamageTry.Invoke();
        
        // These checks come after OnTakeDamageTry, so that event fires even for targets that end
        // up unaffected.
        if (hit.target.GetUndamageable()) return;
        if (hit.target.GetPhysicallyNotOnTile()) return;
        
        bool wasProtected = false;
        // Protection is consumed only by a hit with positive damage; an ice shield is remembered
        // so the blocked text uses its icon and colour.
        if (hit.target.GetProtected() && hit.totalDamage > 0 && hit.result == HitResult.Successful)
        {
            Unit u = hit.target as Unit;
            wasProtected = u != null && u.isIceShielded;
            hit.target.SetProtection(false);
            hit.result = HitResult.Protected;
        }
        
        switch (hit.result)
        {
            case HitResult.Successful:
                ElementSuccess(hit);
                break;
            case HitResult.Protected:
                ElementOnProtected(hit, wasProtected);
                break;
        }
    }

    public void SetDangerous()
    {
        // Idempotent: a second call neither restarts the bomb pulse nor adds duplicate markers.
        if (isDangerous) return;
        
        isDangerous = true;
        if (bomb != null)
        {
            bomb.ScaleBy(.1f, .1f).ThenRestart(-1);
        }
        OnHazardBecomesDangerous.Invoke();

        GetHazardAOE().ForEach(t =>
        {
            if (dangerousPrefab != null)
            {
                // Reuses an inactive pooled marker whose name contains the prefab name; otherwise
                // it instantiates one and adds it to the shared pool.
                GameObject instance = Managers.B.instancedDangerousHazardFeedbacks.FirstOrDefault(o => !o.activeInHierarchy && o.name.Contains(dangerousPrefab.name));
                if (instance != null)
                {
                    instance.SetActive(true);
                    instance.transform.position = t.highPos;
                    dangerousFeedbackInstances.Add(instance);
                }
                else
                {
                    GameObject go = Instantiate(dangerousPrefab, t.highPos, Quaternion.identity, Managers.B.VFXHolder);
                    dangerousFeedbackInstances.Add(go);
                    Managers.B.instancedDangerousHazardFeedbacks.Add(go);
                }
            }
        });
    }

    public void ChargingExplosion()
    {
        // Damage waits for the 0.5 s material tween to finish before StartHazard runs.
        bomb.ScaleBy(-.4f, .5f, Style.InBack);
        bomb.GetComponent<Renderer>()
            .TweenMaterialParamTo("_isChargingExplosion", 1, 0.5f)
            .Then(StartHazard);
    }

    public void StartHazard()
    {
        //Damage Tiles
        if (hazardStarted) { return; }
        hazardStarted = true;
        OnHazardStart.Invoke();
        
        infoBox?.Disable();
        
        // Reset before the feedback calls add their counts, so each run counts only its own
        // impacts.
        impactSent = 0;
        
        // With no start prefab, one centre call covers the whole area. With a prefab, this branch
        // plays it once in the centre; otherwise it plays on every tile.
        if (hazardStartPrefabOnlyInCenterTile || hazardStartPrefab == null)
        {
            HazardStartFeedbackOnTile(tile);
        }
        else
        {
            GetHazardAOE().ForEach(HazardStartFeedbackOnTile);
        }

        // Spawning happens immediately, not after the impacts land.
        if (spawnEntity)
        {
            for (int i = 0; i < entityCount; i++)
            {
                InvokeEntity(entityPrefab);
            }
        }
    }

    private void InvokeEntity(Unit invocation)
    {
        // A fresh random tile that can take a spawn and shows its floor is picked for each call;
        // when none qualifies nothing spawns, so entityCount is only an upper bound.
        Tile t = GetHazardAOE().Where(t => t.CanSpawnSomethingOnIt() && !t.builder.currentPropHidesFloor && !t.builder.hideFloorVisual).Shuffle().FirstOrDefault();
        
        if (t == null) return;
        
        if (!spawnAsBones)
        {
            Unit u = Instantiate(invocation, t.highPos, transform.rotation, transform.parent);
            u.unitPrefab = invocation;
            Managers.U.AddUnit(u);
            Managers.U.OnEnemySpawned.Invoke();
        }
        else
        {
            SkeletonBones bones = Instantiate(invocation.data.bones, t.highPos, transform.rotation, transform.parent);
            // The bones get the unit data's respawn delay, HP and respawn multiplier, and no
            // reward.
            bones.Initialize(invocation.data.bonesRespawnDelay, invocation.data.bonesHP, invocation.data.respawnHPMultiplier, null, invocation, RewardSpawner.Reward.None, "");
        }
    }

    public void OnDelayChanged()
    {
        infoBox?.SetNextAction();
        infoBox?.SetDelay();
    }

    public void UpdateInfoBox(Tile target)
    {
        infoBox?.SetPrecisionPercent(target);
    }

    private void OnVFXImpact(Tile target)
    {
        // Decremented first, so the final impact sees zero and triggers OnAllVFXImpact exactly
        // when the count runs out.
        impactSent--;
        
        if (target.damageableEntity != null)
        {
            ElementTouch(target.damageableEntity);
        }
        
        if (target.darknessArea.IsNotEmpty())
        {
            // Iterates over a copy, so the loop is unaffected if Dissipate changes the tile's
            // darkness list.
            target.darknessArea.Clone().ForEach(d => d.Dissipate());
        }

        if (canDamageCovers && target.cover != null)
        {
            //Damage covers
            target.cover.TakeHit(1);
        }

        // Covers appear only on tiles left completely free, after any entity on the tile has
        // already been hit.
        if (createCoversWhereNoDamage && target.damageableEntity == null && target.cover == null && target.uniqueTrigger == null)
        {
            //Create covers
            CreateCover(target);
        }

        if (impactSent <= 0)
        {
            OnAllVFXImpact();
        }
    }

    private void OnAllVFXImpact()
    {
        Managers.CAM.InstanceShakeBig();
        // Units in the area are captured now so the wait below can check that their HURT
        // animations have ended.
        List<Unit> touchedUnits = GetHazardAOE().Select(t => t.unit).NotNull().ToList();
        
        dangerousFeedbackInstances.ForEach(i => i.SetActive(false));
        dangerousFeedbackInstances.Clear();
        isDangerous = false;

        // The turn is finished only when the playing entity is this hazard's own TurnTrigger, so
        // instant activations never end another entity's turn.
        this.When(
            () => touchedUnits.None(u => u.animState == Unit.AnimState.HURT),
            () =>
            {
                TurnTrigger t = Managers.U.playingEntity as TurnTrigger;
                if (t != null && t.hazard != null && t.hazard == this)
                {
                    t.FinishTurn();
                }
                if (destroyAfterTrigger) KillHazard();
            },
            0.1f
        );
    }

    public int GetDamageOnTarget(IDamageableEntity target)
    {
        if (!doesDamage) return 0;
        
        // Example: damage 3, damageOnPlayer 1, override on: an ally unit takes 1, an enemy or
        // non-unit takes 3; with doesDamage off every target takes 0.
        return ((target as Unit)?.isAlly ?? false) && overrideDamageOnPlayer ? damageOnPlayer : damage;
    }
    
    public void ElementTouch(IDamageableEntity target)
    {
        // Fires before any damage check, even when the computed amount is 0.
        OnElementTouch.Invoke();
        EntityHit.Damage d = new(
            GetDamageOnTarget(target),
            AttackUtils.DamageSource.Hazard,
            damageType
        );
        
        EntityHit hit = new (null, target, HitResult.Successful, false, ListUtils.ToSingletonList(d));
        
        (hit.target as Unit)?.OnTakeDamageTry.Invoke();
        
        if (hit.target.GetUndamageable()) return;
        if (hit.target.GetPhysicallyNotOnTile()) return;
        
        bool wasProtected = false;
        if (hit.target.GetProtected() && hit.totalDamage > 0 && hit.result == HitResult.Successful)
        {
            Unit u = hit.target as Unit;
            wasProtected = u != null && u.isIceShielded;
            hit.target.SetProtection(false);
            hit.result = HitResult.Protected;
        }
        
        switch (hit.result)
        {
            case HitResult.Successful:
                ElementSuccess(hit);
                break;
            case HitResult.Protected:
                ElementOnProtected(hit, wasProtected);
                break;
        }
    }

    public void ElementSuccess(EntityHit hit)
    {
        OnElementDamage.Invoke();
        hit.target.TakeAttackDamage(hit);
        
        // The achievement counts only hero hits from hazards that create covers.
        if ((hit.target as Unit) == Managers.HERO && createCoversWhereNoDamage)
        {
            Managers.S.IncrementAchievement(Achievements.Type.FALLING_STONE_HIT);
        }
    }

    public void ElementOnProtected(EntityHit hit, bool protectionWasIceShield = false)
    {
        OnElementMiss.Invoke();
        if (protectionWasIceShield)
        {
            TextFeedback.NewBouncy().Init(hit.target, Utils.iconIceShield + Managers.U.data.blockedFeedbackText.GetLocalizedString(), TextFeedback.Color.BLUE);
        }
        else
        {
            TextFeedback.NewBouncy().Init(hit.target, Utils.iconProtected + Managers.U.data.blockedFeedbackText.GetLocalizedString(), TextFeedback.Color.YELLOW);
        }
    }

    /// <summary>
    /// Each branch adds to impactSent exactly as many impacts as it schedules. Example with a
    /// 5-tile area, a start prefab and centre-only: +5, and five per-tile impacts fire on the
    /// prefab's anim event or after 0.2 s each.
    /// </summary>
    public void HazardStartFeedbackOnTile(Tile target)
    {
        if (hazardStartPrefab == null)
        {
            if (hazardStartPrefabOnlyInCenterTile)
            {
                // Without a start prefab but with centre-only set, only the centre tile is hit.
                impactSent++;
                HazardImpactFeedbackOnTile(target);
            }
            else
            {
                // With no start prefab, the one call from the centre hits the whole area at once.
                impactSent += GetHazardAOE().Count;
                GetHazardAOE().ForEach(HazardImpactFeedbackOnTile);
            }
        }
        else
        {
            GameObject go = Instantiate(hazardStartPrefab, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
            if (hazardStartPrefabOnlyInCenterTile)
            {
                impactSent += GetHazardAOE().Count;
                
                GetHazardAOE().ForEach(t =>
                {
                    if (hazardStartPrefabHasAnimEventImpact)
                    {
                        go.GetComponent<HazardAnimEvent>()?.OnHazardImpact.AddListener(() =>
                        {
                            HazardImpactFeedbackOnTile(t);
                        });
                    }
                    else
                    {
                        this.Wait(0.2f, () => HazardImpactFeedbackOnTile(t));
                    }
                });
            }
            else
            {
                // Per-tile prefab: StartHazard calls this once per area tile, so the counts add up
                // to the area size before any delayed impact lands.
                impactSent++;
                if (hazardStartPrefabHasAnimEventImpact)
                {
                    go.GetComponent<HazardAnimEvent>()?.OnHazardImpact.AddListener(() => { HazardImpactFeedbackOnTile(target); });
                }
                else
                {
                    this.Wait(0.2f, () => HazardImpactFeedbackOnTile(target));
    
                }
            }
        }
    }

    public void HazardImpactFeedbackOnTile(Tile target)
    {
        // The impact VFX is optional; the tile effects run either way.
        if (hazardImpactPrefab != null)
        {
            Instantiate(hazardImpactPrefab, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
        }

        OnVFXImpact(target);
    }

    public void CreateCover(Tile tile)
    {
        Cover cover = Instantiate(coverSpawnPrefab, tile.coverPos, Quaternion.identity, tile.transform).GetComponent<Cover>();
        cover.DamageVisuals();

        // Random whole quarter turn, so a rolled 2 rotates the cover by 180 degrees.
        cover.transform.Rotate(RandomUtils.Random(this, 0, 4) * 90 * Vector3.up);
        
        cover.tiles = tile.ToSingletonList();
        // Links the cover to the tile both ways, and to the tile builder, so both views agree on
        // the new obstacle.
        tile.cover = cover;
        tile.builder.cover = cover.cover;
        tile.couldBeNotWalkableNextTurn = false;
        
        // HazardArea listens here to count the covers it owns.
        OnCreateCover.Invoke(tile);
        
        Managers.U.OnCoverChanged();
    }

    public bool GetVisible()
    {
        return true;
    }

    public Tile GetTile()
    {
        return tile;
    }

    /// <summary>
    /// Hovering the hazard highlights its info box when it has one.
    /// </summary>
    public void HoverEnterTarget()
    {
        infoBox?.SetIsHovered(true);
    }

    public void HoverExitTarget()
    {
        infoBox?.SetIsHovered(false);
    }

    public bool GetHoverable()
    {
        return true;
    }

    public bool GetTargetable()
    {
        return true;
    }

    public void OnClicked()
    {
        
    }
}
