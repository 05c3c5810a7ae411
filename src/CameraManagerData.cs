/*
 * A ScriptableObject holding CameraManager's tuning: follow distance and pitch, pan offsets, zoom
 * steps and limits, orientation speed, clamp, damping and reset timing, the shake decay curve with
 * three presets, and the merchant transition curves.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Day of the Shell/Managers/Camera Manager Data", order = -100)]
public class CameraManagerData : ScriptableObject
{
    public Unit.BodyPart heroTargetBodyPart;
    public int distanceToHero;
    public int angle;
    public float forwardOffset;
    public int farSightForwardOffset;
    /// <summary>
    /// The percentage by which each zoom step shortens the distance in ZoomToTargetDistance.
    /// </summary>
    public int scrollSize;
    public int zoomOutMax;
    public int zoomInMax;
    public float orientationSpeed;
    public float maxOrientation;
    public float orientationDamping;
    public float orientationResetTime;
    public float orientationResetAngle;

    public AnimationCurve shakeCurve;

    public CameraManager.ShakeParams smallShake;
    public CameraManager.ShakeParams mediumShake;
    public CameraManager.ShakeParams bigShake;

    public CameraManager.Transition transitionToMerchant;
    public CameraManager.Transition transitionFromMerchant;

}
