/*
 * Moves a projectile at constant speed from its current position to a chosen body-part height
 * above a target tile, optionally along an arc, and raises events at launch, on each frame and on
 * impact. FireAt sets the endpoints and flight time, Update advances the flight, and Hit settles
 * it. Hit runs once: it raises OnImpactTry, then OnImpactSucceed or OnImpactMiss according to the
 * hit flag given to FireAt. It then hides the bullet and destroys the object after 5 seconds.
 */
using System;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class Projectile : MonoBehaviour
{
    public enum ProjectileOrigin
    {
        Gun,
        Spear
    }

    public UnityEvent2 OnShoot, OnImpactTry, OnImpactSucceed, OnImpactMiss;
    public UnityEvent2<float> OnUpdate;
    
    public float speed;
    public bool curved;
    public ProjectileOrigin origin; 
    
    public Unit.BodyPart target;
    public bool editState;
    public Vector3 startPosition;
    public Vector3 endPosition;
    public Vector3 straightPosition;
    private float duration = 1f;
    private float progress;

    private float flightTime;
    private bool isFlying;

    public float curveY;

    public bool attackHits;
    public bool done;
    
    public Transform bullet;

    public void FireAt(Tile targetTile, bool hit)
    {
        OnShoot.Invoke();
        attackHits = hit;
        startPosition = transform.position;
        endPosition = GetTargetPosition(targetTile);
        Debug.DrawLine(startPosition, endPosition, Color.red, 1f);
        if (Vector3Utils.IsNan(endPosition))
        {
            endPosition = startPosition;
        }
        
        // Flight time is distance over speed; 10 units at speed 20 take 0.5 s. Zero distance, or
        // 0/0 giving NaN, lands at once in the branch below.
        duration = (Vector3Utils.DistanceTo(startPosition, endPosition) / speed);
        progress = 0;
        flightTime = 0;
        isFlying = true;

        if (float.IsNaN(duration) || duration <= 0)
        {
            bullet.ScaleTo(0, 0.1f, Style.Dynamic);
            Hit();
            isFlying = false;
        }
    }

    public Vector3 GetTargetPosition(Tile targetTile)
    {
        // A null tile aims at the world origin.
        if (targetTile == null) return Vector3.zero;
        
        var targetSize = targetTile.unit?.size ?? 1;
        var bottom = targetTile.walkPos;
        // Heights are relative to the unit's size, or 1 when the tile has no unit: chest 0.5, head
        // 1, overhead 1.5. Any other body part throws.
        var offset = target switch
        {
            Unit.BodyPart.FEET => 0,
            Unit.BodyPart.CHEST => targetSize - 0.5f,
            Unit.BodyPart.HEAD => targetSize,
            Unit.BodyPart.OVERHEAD => targetSize + 0.5f,
            _ => throw new ArgumentOutOfRangeException()
        };

        return bottom.AddY(offset);
    }
    
    public void Update()
    {
        UpdateProjectile(Time.deltaTime);
    }

    public void UpdateProjectile(float deltaTime)
    {
        if (!isFlying) return;

        flightTime += deltaTime;
        progress = Mathf.Clamp01(flightTime / duration);

        // Computed as an offset from the start point; the start is added back after the arc.
        Vector3 currentPosition = Vector3.Lerp(Vector3.zero, endPosition - startPosition, progress);
        // The arc is 0 at both ends and peaks at 2 halfway through the flight.
        curveY = curved ? (Mathf.Sin(progress * Mathf.PI) * 2) : 0;

        // Stored before OnUpdate fires so listeners can read the unarced offset for the current
        // progress.
        straightPosition = currentPosition;
        OnUpdate.Invoke(progress);

        currentPosition = startPosition + currentPosition.AddY(curveY);
    
        // Replace invalid values
        if (float.IsNaN(currentPosition.x) || float.IsInfinity(currentPosition.x))
            currentPosition.x = 0;
        if (float.IsNaN(currentPosition.y) || float.IsInfinity(currentPosition.y))
            currentPosition.y = 0;
        if (float.IsNaN(currentPosition.z) || float.IsInfinity(currentPosition.z))
            currentPosition.z = 0;
        // Turns only when the position changes, so LookAt never gets two identical points.
        if(currentPosition != transform.position)
            transform.rotation = QuaternionUtil.LookAt(transform.position, currentPosition);
        transform.position = currentPosition;
        
        // Impact also happens if the projectile reaches height 0 or below before finishing its
        // path.
        if (progress >= 1 || transform.position.y <= 0)
        {
            bullet.ScaleTo(0, 0.1f, Style.Dynamic);
            Hit();
            isFlying = false;
        }
    }
    public void Hit()
    {
        // Guards against a second impact from the zero-duration path in FireAt or from later
        // updates.
        if (done) return;
        done = true;
        OnImpactTry.Invoke();
        if (attackHits) OnImpactSucceed.Invoke();
        else OnImpactMiss.Invoke();
        bullet.SetActive(false);
        Destroy(gameObject, 5);
    }

}
