/*
 * A singleton camera rig that follows the hero in play. Unless a cutscene is running, Update
 * builds a target point from the hero plus offsets for the acting unit, the hovered cursor, far
 * sight and shake. It then eases the holder toward that point, eases the camera's local Z toward a
 * distance derived from the zoom level, and damps the holder's yaw toward a target orientation.
 * Scripted zooms and merchant transitions tween the camera directly. Three feedback cameras render
 * in LateUpdate only when flagged, and post-process volumes get their weights tweened. All tuning
 * comes from the CameraManagerData asset.
 */
using System;
using UnityEngine;
using Renrovio.CoolUtils;
using DG.Tweening;
using Renrovio.CoolerTween;
using UnityEngine.Rendering;
using System.Linq;

public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Strength and duration of one shake preset; Shake() hands itself to Managers.CAM.
    /// </summary>
    [Serializable]
    public class ShakeParams
    {
        public float strength;
        public float duration;

        public ShakeParams(float strength, float duration)
        {
            this.strength = strength;
            this.duration = duration;
        }

        public void Shake()
        {
            Managers.CAM.Shake(this);
        }
    }

    /// <summary>
    /// Snapshot of a camera's world position, Euler rotation and field of view, used to save the
    /// pre-merchant pose and to read the merchant camera's pose.
    /// </summary>
    [Serializable]
    public class CameraState
    {
        public Vector3 position;
        public Vector3 rotation;
        public float fieldOfView;

        public CameraState(Vector3 position, Vector3 rotation, float fieldOfView)
        {
            this.position = position;
            this.rotation = rotation;
            this.fieldOfView = fieldOfView;
        }

        public CameraState(Camera cam)
        {
            position            = cam.transform.position;
            rotation            = cam.transform.rotation.eulerAngles;
            fieldOfView         = cam.fieldOfView;
        }

    }

    /// <summary>
    /// Shared duration plus one easing curve each for position, rotation and field of view, applied
    /// by TransitionTo.
    /// </summary>
    [Serializable]
    public class Transition
    {
        public float duration;
        public AnimationCurve position;
        public AnimationCurve rotation;
        public AnimationCurve fov;

        public Transition(AnimationCurve position, AnimationCurve rotation, AnimationCurve fov, float duration)
        {
            this.duration = duration;
            this.position = position;
            this.rotation = rotation;
            this.fov = fov;
        }

    }

    /// <summary>
    /// Passes the camera's local Z and the distances at the two zoom limits to Prel; returns 1 when
    /// there is no camera.
    /// </summary>
    public float normalizedZoom
    {
        get
        {
            if(camRef != null) return camRef.transform.GetLocalZ().Prel(ZoomToTargetDistance(data.zoomOutMax), ZoomToTargetDistance(data.zoomInMax));
            return 1f;
        }
    }

    public CameraManagerData data;
    public bool editState;

    /// <summary>
    /// Zoom level in steps, clamped to [zoomOutMax, zoomInMax] by Scroll. UpdateScroll resets it to
    /// 0 three seconds after lastZoomIn, the time of the last nonzero scroll.
    /// </summary>
    public float targetScroll;
    public float lastZoomIn;

    /// <summary>
    /// Shake state written by the shake tween and read every frame by GetShakeOffset.
    /// </summary>
    public float currentShakeStrength;
    public float shakeProgress;
    public Vector3 currentShakeDirection;
    public bool currentShakeIsDirectional;
    public Tweener shakeTweenCompletion, shakeTween;
    /// <summary>
    /// Camera pose captured on entering the merchant state and restored by TransitionBack.
    /// </summary>
    public CameraState oldCameraState;


    /// <summary>
    /// Dirty flags that UpdateFeedbackCameras consumes and clears each LateUpdate.
    /// </summary>
    public bool needUpdateFogMove;
    public bool needUpdateTerrain;
    public bool needUpdateDanger;

    /// <summary>
    /// One tweener per volume, so a new weight request can kill the tween still running on that
    /// volume.
    /// </summary>
    public Tweener cardPostProcessTween;
    public Tweener dangerPostProcessTween;
    public Tweener flankingPostProcessTween;
    public Tweener cinematicPostProcessTween;
    public Tweener weaponPostProcessTween;


    /// <summary>
    /// While true, UpdateTargetPosition returns early so camTarget stays put and the merchant
    /// tweens own the camera.
    /// </summary>
    public bool inMerchantState;
    public bool isFollowingTarget;
    public Unit currentTarget;

    public Volume weaponPostProcess;

    /// <summary>
    /// DeltaAngle takes the shortest signed difference, so a current yaw of 350 and a target of 10
    /// differ by 20 degrees, not 340.
    /// </summary>
    public bool orientationIsChanging => (Mathf.DeltaAngle(GetOrientation(), targetOrientation)).Abs() > data.orientationResetAngle;
    /// <summary>
    /// In reset mode (camOrientReset 0), panning is blocked while the orient input is held or while
    /// the yaw is still turning toward a nonzero target. In the other mode, panning is blocked only
    /// while the input is held.
    /// </summary>
    public bool orientationBlocksCameraPan
    {
        get 
        {
            if (Managers.S.settingSave.gameplay.camOrientReset == 0)
            {
                if (targetOrientation.IsAbout(0)) return false;
                if (Managers.INPUT.orientCameraEnabler) return true;
                if (orientationIsChanging) return true;
            }
            else
            {
                if (Managers.INPUT.orientCameraEnabler) return true;
            }
            return false;
        }
    }
    /// <summary>
    /// Target yaw in degrees, in the same 225-offset frame as GetOrientation; lastOrientation is
    /// the time of the last orientation input and starts the reset delay.
    /// </summary>
    public float targetOrientation;
    public float lastOrientation;

    public bool disableCameraReset;

    public Vector3 currentFarSightOffset;

    #region REFERENCES
    /// <summary>
    /// camRef's local Z is its distance behind camHolder; camHolder carries pitch, yaw and position
    /// and eases toward camTarget.
    /// </summary>
    public Camera camRef;

    public Transform camHolder;
    public Transform camTarget;

    public Camera fogMoveCamera;
    public Camera terrainCamera;
    public Camera dangerZoneCamera;

    public Volume powerCardPostProcess;
    public Volume dangerPostProcess;
    public Volume flankingPostProcess;
    public Volume standardVolume;
    public Volume cinematicVolume;

    public Light directionalLight;
    #endregion

    private static CameraManager _instance;
    /// <summary>
    /// Returns the cached instance, or else searches the scene once and caches what it finds.
    /// </summary>
    public static CameraManager instance { get { return _instance != null ? _instance : (_instance = FindObjectOfType<CameraManager>() ?? _instance); } }
    
    /// <summary>
    /// The first instance claims the singleton slot, and any later duplicate destroys its whole
    /// GameObject.
    /// </summary>
    public void Awake()
    {
        if (_instance == null) _instance = this;
        if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    public void Start()
    {
        inMerchantState = false;
        if (Managers.L.isCutscene) return;
        TeleportToTargetPosition();
        InitFeedbackCameras();
    }

    /// <summary>
    /// The target is refreshed before the lerp, so the holder chases this frame's target. While
    /// combat input is disabled, local Z is not eased, which leaves it to whatever tween is moving
    /// it.
    /// </summary>
    public void Update()
    {
        if (Managers.L.isCutscene) return;
        UpdateTargetPosition();
        UpdateScroll();
        UpdateOrientation();
        if (camHolder) LerpToTargetPosition();
        if (Managers.L.combatInputDisabled) return;
        if(camRef) SetDistanceToHero();
    }
    /// <summary>
    /// Runs after every Update, so feedback renders requested anywhere this frame happen in the
    /// same frame.
    /// </summary>
    public void LateUpdate()
    {
        UpdateFeedbackCameras();
    }
    /// <summary>
    /// In follow mode only the unit's position and shake are used. Otherwise the hero's body part
    /// is summed with all the offsets. Shake is applied to the target, not the camera, so the
    /// holder lerp smooths it.
    /// </summary>
    public void UpdateTargetPosition()
    {
        if (Managers.U == null || Managers.HERO == null || camTarget == null) return;
        if (inMerchantState) return;
        
        var shakeOffset = GetShakeOffset();

        if (isFollowingTarget && currentTarget != null) camTarget.position = currentTarget.transform.position + shakeOffset;
        else camTarget.position = Managers.HERO.GetPositionOf(data.heroTargetBodyPart) + GetEnemyOffset() + GetForwardOffset() + GetFarSightOffset() + shakeOffset;
    }
    public void SetFollowTarget(Unit newTarget)
    {
        isFollowingTarget = true;
        currentTarget = newTarget;
    }
    /// <summary>
    /// Clears the flag but keeps currentTarget.
    /// </summary>
    public void StopFollowTarget()
    {
        isFollowingTarget = false;
    }
    /// <summary>
    /// Returns a unit vector from the hero toward the acting unit, measured at the same body part
    /// on both. This makes the camera lean one world unit toward whoever is acting.
    /// </summary>
    public Vector3 GetEnemyOffset()
    {
        if (!CanMoveCameraTo(Managers.U.playingUnit)) return Vector3.zero;
        Vector3 heroPos = Managers.HERO.GetPositionOf(data.heroTargetBodyPart);
        Vector3 intPos = Managers.U.playingUnit.GetPositionOf(data.heroTargetBodyPart);
        return Vector3Utils.VectorTo(heroPos, intPos).WithMagnitude(1f);
    }
    /// <summary>
    /// Only a non-null, non-hero unit whose turn state is PLAYING qualifies.
    /// </summary>
    public bool CanMoveCameraTo(Unit unit)
    {
        if (unit == null) return false;
        if (unit == Managers.HERO) return false;
        if (unit.turnState != Unit.TurnState.PLAYING) return false;
        return true;
    }

    public Vector3 GetForwardOffset()
    {
        if (Managers.L.combatInputDisabled) return Vector3.zero;
        if (orientationBlocksCameraPan) return Vector3.zero;
        return GetRawForwardOffset() * data.forwardOffset;
    }
    /// <summary>
    /// Zero while the window is unfocused. The scale is the gap between the two offsets: with
    /// farSightForwardOffset 6 and forwardOffset 2, currentFarSightOffset is multiplied by 4.
    /// </summary>
    public Vector3 GetFarSightOffset()
    {
        if (Managers.L.combatInputDisabled) return Vector3.zero;
        if (orientationBlocksCameraPan) return Vector3.zero;
        if (!Application.isFocused) return Vector3.zero;
        return currentFarSightOffset * (data.farSightForwardOffset - data.forwardOffset);
    }
    /// <summary>
    /// The distance from the hero to the hovered world point is capped at 10 and divided by 10, so
    /// the length falls in [0, 1]. A cursor 4 units away gives 0.4; one 25 units away gives 1.
    /// </summary>
    public Vector3 GetRawForwardOffset()
    {
        var targetVec = Vector3Utils.VectorTo(Managers.HERO, Managers.CONTROLS.hoveredPos.ToWorld());
        var magnitude = targetVec.magnitude.AtMost(10) / 10f;
        return targetVec.WithMagnitude(magnitude);
    }
    /// <summary>
    /// Scaled by the screenshake setting, so a setting of 0 removes shake entirely.
    /// </summary>
    public Vector3 GetShakeOffset()
    {
        return Managers.S.settingSave.visuals.screenshake * (currentShakeIsDirectional ? GetDirectionalShakeOffset() : Vector3Utils.RandomInsideSphere(this, currentShakeStrength ));
    }
    /// <summary>
    /// At shakeProgress 0 the offset points fully along the direction, and it blends toward a
    /// random offset as progress reaches 1. The radius of both is the decaying strength.
    /// </summary>
    public Vector3 GetDirectionalShakeOffset()
    {
        var targetVector = currentShakeDirection.normalized * currentShakeStrength;
        var randomVector = Vector3Utils.RandomInsideSphere(this, currentShakeStrength );
        return Vector3.Lerp(targetVector, randomVector, shakeProgress);
    }
    /// <summary>
    /// Sets the pitch, takes one easing step on the distance, and then copies the target position
    /// straight into the holder with no lerp.
    /// </summary>
    public void TeleportToTargetPosition()
    {
        if (camHolder == null || Managers.HERO == null) return;
        camHolder.SetRotationX(-data.angle);
        SetDistanceToHero();
        UpdateTargetPosition();
        camHolder.position = camTarget.position;
    }
    public void LerpToTargetPosition()
    {
        // Each frame the holder moves part of the way to the target through TimeIndependentLerpTo
        // with factor 0.05.
        camHolder.position = camHolder.position.TimeIndependentLerpTo(camTarget.position, 0.05f);
    }
    public void SetDistanceToHero()
    {
        camRef.transform.SetLocalZ(camRef.transform.GetLocalZ().TimeIndependentLerpTo(GetTargetDistanceToHero(), 0.05f));
    }
    public float GetTargetDistanceToHero()
    {
        return ZoomToTargetDistance(targetScroll);
    }
    public float GetOrientation()
    {
        // C# % keeps the sign, so a holder yaw of 200 gives -25. SetOrientation(-25) maps back to
        // 200.
        return camHolder != null ? (camHolder.GetRotationY() - 225f) % 360f : 0;
    }
    public void SetOrientation(float f)
    {
        camHolder?.SetRotationY((f + 225f) % 360f);
    }
    /// <summary>
    /// Input is scaled by speed times maxOrientation: f 1, speed 0.1, max 45 adds 4.5 degrees.
    /// Reset mode clamps the result to ±maxOrientation.
    /// </summary>
    public void AddOrientation(float f)
    {
        if (f.IsAbout(0)) return;
        targetOrientation += f * data.orientationSpeed * data.maxOrientation;
        targetOrientation %= 360f;
        if(Managers.S.settingSave.gameplay.camOrientReset == 0) targetOrientation = targetOrientation.Clamp(-data.maxOrientation, data.maxOrientation);
        lastOrientation = Time.time;
    }
    /// <summary>
    /// Holding the orient input keeps refreshing lastOrientation, so no reset fires. Once orienting
    /// stops, reset mode returns the target to 0; the other mode snaps to the nearest multiple of
    /// 90 only if it is within 25 degrees.
    /// </summary>
    public void UpdateOrientation()
    {
        if (Managers.INPUT.orientCameraEnabler) lastOrientation = Time.time;
        if (StoppedOrienting())
        {
            if(Managers.S.settingSave.gameplay.camOrientReset == 0)
            {
                ResetOrientation();
            }
            else
            {
                var distToClosestAngle = Mathf.DeltaAngle(ClosestAngle(), targetOrientation).Abs();
                if(distToClosestAngle < 25) SnapOrientation();
            }
        }
        float diff = Mathf.DeltaAngle(GetOrientation(), targetOrientation);
        if (diff == 0f) return;
        // 1 - damping^dt is a frame-rate-independent fraction of the gap. With damping 0.01 and dt
        // 0.016 it is about 0.071. Gaps under 0.1 degree close fully.
        var lerp = diff.Abs() < 0.1f ? 1f : 1f - data.orientationDamping.Pow(Time.deltaTime);
        camHolder.AddRotationY(diff * lerp);
    }
    /// <summary>
    /// False while the yaw is still catching up; otherwise it defers to SecondsPassedSince with
    /// orientationResetTime and lastOrientation.
    /// </summary>
    public bool StoppedOrienting()
    {
        if (orientationIsChanging) return false;
        return Time.time.SecondsPassedSince(data.orientationResetTime, lastOrientation);
    }
    public int ClosestAngle()
    {
        // Rounds to the nearest quarter turn: a target of 130 gives 1.44, which rounds to 1,
        // giving 90.
        return (targetOrientation / 90f).Round() * 90;
    }
    public void ResetOrientation()
    {
        targetOrientation = 0;
    }
    public void SnapOrientation()
    {
        targetOrientation = ClosestAngle();
    }

    public void UpdateScroll()
    {
        if (Time.time - lastZoomIn > 3f && !disableCameraReset) targetScroll = 0;
    }
    public void Scroll(float value)
    {
        if (value == 0f) return;
        targetScroll = (targetScroll + value).Clamp(data.zoomOutMax, data.zoomInMax);
        lastZoomIn = Time.time;
    }
    /// <summary>
    /// Each zoom step scales the base distance by (1 - scrollSize/100). With a distance of 10 and
    /// scrollSize 10, zoom 2 gives 8.1 and zoom -1 gives about 11.1.
    /// </summary>
    public float ZoomToTargetDistance(float zoom)
    {
        return data.distanceToHero * (1 - data.scrollSize/100f).Pow(zoom);
    }

    #region INPUT
    /// <summary>
    /// These are wrappers that send preset shakes to the singleton; the ReverseDir variants negate
    /// the direction.
    /// </summary>
    public void InstanceShakeSmall() { instance.Shake(data.smallShake); }
    public void InstanceShakeMedium() { instance.Shake(data.mediumShake); }
    public void InstanceShakeBig() { instance.Shake(data.bigShake); }


    public void InstanceShakeSmallDirectionalReverseDir(Vector3 dir) { instance.Shake(data.smallShake, true, -dir); }
    public void InstanceShakeMediumDirectionalReverseDir(Vector3 dir) { instance.Shake(data.mediumShake, true, -dir); }
    public void InstanceShakeBigDirectionalReverseDir(Vector3 dir) { instance.Shake(data.bigShake, true, -dir); }

    public void InstanceShakeSmallDirectional(Vector3 dir) { instance.Shake(data.smallShake, true, dir); }
    public void InstanceShakeMediumDirectional(Vector3 dir) { instance.Shake(data.mediumShake, true, dir); }
    public void InstanceShakeBigDirectional(Vector3 dir) { instance.Shake(data.bigShake, true, dir); }
    #endregion

    public void Shake(ShakeParams param)
    {
        Shake(param, false, Vector3.zero);
    }
    /// <summary>
    /// Taking the max of the current and requested strength means a weaker shake never lowers a
    /// stronger one in progress, though it does restart the decay with its own duration. The old
    /// tween is killed without completing, so its OnComplete does not zero the state.
    /// </summary>
    public void Shake(ShakeParams param, bool directionalShake, Vector3 direction)
    {
        currentShakeIsDirectional = directionalShake;
        currentShakeDirection = directionalShake ? direction : (Vector3)Vector2.zero;
        float startStrength = Mathf.Max(currentShakeStrength, param.strength);
        currentShakeStrength = startStrength;

        shakeTween?.Kill(false);
        shakeProgress = 0;
        // t runs linearly from 0 to 1 over the duration. Strength is Lerp(start, 0,
        // shakeCurve(t)), so a curve rising from 0 to 1 decays the strength from start to zero.
        shakeTween = DOTween.To(() => 0f, (t) => {
            shakeProgress = t;
            currentShakeStrength = Mathf.Lerp(startStrength, 0, data.shakeCurve.Evaluate(t));
        }, 1, param.duration)
        .SetEase(Ease.Linear)
        .OnComplete(() => {
            shakeProgress = 0;
            currentShakeStrength = 0;
        });
    }
    /// <summary>
    /// The direction runs from the attacker to the intended main target's tile; the recoil variant
    /// below negates it.
    /// </summary>
    public void ShakeAttackDirection(ShakeParams param, Attack attack)
    {
        Shake(param, true, attack.attacker.VectorTo(attack.intendedMainTarget?.GetTile()));
    }

    #region INPUT
    public void InstanceSmallShakeRecoil(Attack attack) { instance.ShakeAttackRecoilDirection(data.smallShake, attack); }
    public void InstanceMediumShakeRecoil(Attack  attack) { instance.ShakeAttackRecoilDirection(data.mediumShake, attack); }
    public void InstanceBigShakeRecoil(Attack attack) { instance.ShakeAttackRecoilDirection(data.bigShake, attack); }
    #endregion

    public void ShakeAttackRecoilDirection(ShakeParams param, Attack attack)
    {
        Shake(param, true, -attack.attacker.VectorTo(attack.intendedMainTarget?.GetTile()));
    }

    /// <summary>
    /// These zoom tweens move local Z directly to half the current target distance and back.
    /// </summary>
    public void FinalZoom()
    {
        camRef.MoveLocalZTo(GetTargetDistanceToHero()/2f, 5f, Style.EaseOut);
    }
    public void UndoFinalZoom()
    {
        camRef.MoveLocalZTo(GetTargetDistanceToHero(), 5f, Style.EaseOut);
    }
    public void CelebrationZoom()
    {
        camRef.MoveLocalZTo(GetTargetDistanceToHero()/2f, 2f, Style.EaseOut);
    }
    public void CelebrationUnzoom()
    {
        camRef.MoveLocalZTo(GetTargetDistanceToHero(), 2f, Style.EaseOut);
    }
    /// <summary>
    /// Snaps to half distance at once, then after one second tweens out to the distance captured
    /// before the snap.
    /// </summary>
    public void IntroZoom()
    {
        var targetDistance = GetTargetDistanceToHero();
        camRef.transform.SetLocalZ(GetTargetDistanceToHero()/2f);
        this.Wait(1f, () => camRef.MoveLocalZTo(targetDistance, 0.7f, Style.Exponential));
    }
    
    /// <summary>
    /// Uses the zoomOutMax distance rather than the current zoom level, dips to half of it, and
    /// returns after two seconds.
    /// </summary>
    public void BossZoom()
    {
        float targetDistance = ZoomToTargetDistance(data.zoomOutMax);
        camRef.MoveLocalZTo(targetDistance / 2f, 0.7f, Style.Exponential);
        this.Wait(2f, () => camRef.MoveLocalZTo(targetDistance, 1f, Style.Exponential));
    }

    /// <summary>
    /// The flag is set first so target updates stop before the camera is tweened to the merchant
    /// camera's pose.
    /// </summary>
    public void TransitionToMerchant(Camera targetCamera)
    {
        inMerchantState = true;
        oldCameraState = new CameraState(camRef);
        TransitionTo(new CameraState(targetCamera), data.transitionToMerchant);
    }
    /// <summary>
    /// The flag is cleared only after the return transition's duration. The local X and Y offsets
    /// are then eased back to 0.
    /// </summary>
    public void TransitionBack()
    {
        TransitionTo(oldCameraState, data.transitionFromMerchant);
        this.Wait(data.transitionFromMerchant.duration, () => 
        {
            inMerchantState = false;
            camRef.MoveLocalXTo(0, 0.5f, Style.EaseOut);
            camRef.MoveLocalYTo(0, 0.5f, Style.EaseOut);
        });
    }
    /// <summary>
    /// Three tweens share one duration, each reshaped by its own curve through SetEase.
    /// </summary>
    public void TransitionTo(CameraState camState, Transition t)
    {
        camRef.MoveTo(camState.position, t.duration, Style.Linear).SetEase(t.position);
        camRef.RotateTo(Quaternion.Euler(camState.rotation), t.duration, Style.Linear).SetEase(t.rotation);
        camRef.DOFieldOfView(camState.fieldOfView, t.duration).SetEase(t.fov);
    }
    
    #region FEEDBACK_CAMERAS
    /// <summary>
    /// The three feedback camera objects are deactivated so they don't render on their own. The
    /// terrain render is requested two frames later, and the weapon volume's weight drops to 0
    /// immediately.
    /// </summary>
    public void InitFeedbackCameras()
    {
        this.WaitForFrames(2, UpdateTerrainCamera);
        fogMoveCamera.gameObject.SetActive(false);
        terrainCamera.gameObject.SetActive(false);
        dangerZoneCamera.gameObject.SetActive(false);
        Managers.CAM.SetWeaponPostProcessWeightTo(0,0);
        UpdateDangerZoneCamera();
        fogMoveCamera.backgroundColor = Color.black;
    }
    public void UpdateFogMoveCamera()
    {
        needUpdateFogMove = true;
    }
    public void UpdateTerrainCamera()
    {   
        needUpdateTerrain = true;
    }
    public void UpdateDangerZoneCamera()
    {
        needUpdateDanger = true;
    }
    /// <summary>
    /// Each flagged camera renders at most once per call, however many requests arrived, and then
    /// all flags are cleared.
    /// </summary>
    public void UpdateFeedbackCameras()
    {
        if (needUpdateFogMove) fogMoveCamera.Render();
        if (needUpdateTerrain) terrainCamera.Render();
        if (needUpdateDanger) dangerZoneCamera.Render();
        needUpdateFogMove = false;
        needUpdateTerrain = false;
        needUpdateDanger = false;
    }
    /// <summary>
    /// Flags all three cameras and renders them now instead of waiting for LateUpdate.
    /// </summary>
    public void ForceUpdateFeedbackCameras()
    {
        UpdateFogMoveCamera();
        UpdateTerrainCamera();
        UpdateDangerZoneCamera();
        UpdateFeedbackCameras();
    }
    #endregion
    
    #region POST-PROCESS
    /// <summary>
    /// Ramps the danger volume to full weight over 0.05 s, then after 0.05 s ramps it back to the
    /// health-based weight.
    /// </summary>
    public void TriggerRedFlash()
    {
        SetDangerHaloWeightTo(1, 0.05f);
        this.Wait(0.05f, () => SetDangerHaloWeightTo(TargetDangerHaloWeight(), 0.05f));
    }
    public void UpdateRedHalo()
    {
        dangerPostProcess.weight = TargetDangerHaloWeight();
    }
    /// <summary>
    /// Returns 0.3 below a quarter of max health and 0 otherwise: with max 100, health 24 gives 0.3
    /// and health 25 gives 0.
    /// </summary>
    public float TargetDangerHaloWeight()
    {
        if (Managers.HERO.currentHealth >= Managers.HERO.maxHealth * 0.25f) return 0;
        return 0.3f;
    }

    /// <summary>
    /// The volume object is activated first so its weight has a visible effect.
    /// </summary>
    public void SetCinematicPostProcessWeightTo(float value, float duration)
    {
        if(!cinematicVolume.gameObject.activeInHierarchy) 
            cinematicVolume.gameObject.SetActive(true);
        SetPostProcessWeightTo(ref cinematicPostProcessTween, cinematicVolume, value, duration);
    }
    public void SetDangerHaloWeightTo(float value, float duration)
    {
        SetPostProcessWeightTo(ref dangerPostProcessTween, dangerPostProcess, value, duration);
    }
    public void SetCardPostProcessWeightTo(float value, float duration)
    {
        SetPostProcessWeightTo(ref cardPostProcessTween, powerCardPostProcess, value, duration);
    }
    public void SetFlankingPostProcessWeightTo(float value, float duration)
    {
        SetPostProcessWeightTo(ref flankingPostProcessTween, flankingPostProcess, value, duration);
    }
    public void SetWeaponPostProcessWeightTo(float value, float duration = 0.2f)
    {
        SetPostProcessWeightTo(ref weaponPostProcessTween, weaponPostProcess, value, duration);
    }
    /// <summary>
    /// The tweener is passed by ref so the new tween lands in the caller's field and the next
    /// request can kill it. A null volume returns before the old tween is touched.
    /// </summary>
    public void SetPostProcessWeightTo(ref Tweener tween, Volume volume, float value, float duration)
    {
        if (volume == null) return;
        tween?.Kill();
        tween = DOTween.To(() => volume.weight, (x) => volume.weight = x, value, duration)
        .SetEase(Ease.OutQuad);
    }
    #endregion
}
