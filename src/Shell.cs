/*
 * A coin pickup that pops upward on spawn, then after two seconds drops its physics and glides
 * each frame toward the point 20 units along the camera ray through the HUD coin counter, adding
 * one coin and destroying itself once within 0.5 units.
 */
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;

public class Shell : MonoBehaviour
{
    public UnityEvent OnSpawn;
    public UnityEvent OnCollect;

    public float initialUpwardsVelocity;
    public float moveToPlayerLerpSpeed;
    public bool moveToPlayer;
    
    public Rigidbody rig;

    public void Start()
    {
        OnSpawn.Invoke();
        rig.velocity = Vector3.up * initialUpwardsVelocity;
        this.Wait(2f, StartMovingToPlayer);
    }

    public void StartMovingToPlayer()
    {
        // Removing the Rigidbody keeps physics from acting on the object while Update moves it by
        // hand.
        Destroy(rig);
        moveToPlayer = true;
    }
    
    public void Update()
    {
        if (!moveToPlayer) return;
        
        var playerPosition = Managers.CAM.camRef.ScreenPointToRay(Managers.UI.hUD.coins.transform.position).GetPoint(20);
        // A fixed lerp fraction closes the same share of the remaining gap each frame, so the
        // approach slows near the target and the 0.5 threshold lets it finish.
        transform.position = Vector3.Lerp(transform.position, playerPosition, moveToPlayerLerpSpeed);
        if (Vector3.Distance(transform.position, playerPosition) < 0.5f) Collect();
    }

    public void Collect()
    {
        Managers.L.AddOneCoin();
        OnCollect.Invoke();
        Destroy(gameObject);
    }
}
