/*
 * Plays the turtle's pet and celebration sounds from a TurtleSoundData asset, attached to this
 * game object.
 */
using UnityEngine;

public class TurtleSounds : MonoBehaviour
{
    public TurtleSoundData TurtleShellySounds;
    
    public void Turtle_Pet()
    {
        SoundUtils.OneShot(TurtleShellySounds?.pet, this.gameObject);
    }

    public void Turtle_Celebration()
    {
        SoundUtils.OneShot(TurtleShellySounds?.celebration, this.gameObject);
    }

}
