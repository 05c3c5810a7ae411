/*
 * Plays the backflip one-shot at this object's position from its sound asset.
 */
using UnityEngine;

public class W1EliteSaliereSounds : MonoBehaviour
{
    public W1EliteSaliereSoundData w1EliteSaliereSounds;

    public void Backflip()
    {
        SoundUtils.OneShot(w1EliteSaliereSounds?.backflip, transform.position);
    }
}
