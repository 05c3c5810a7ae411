/*
 * Registers the door on the grid tile beneath it. Open and Close set every listed animator's
 * trigger and record the state in open.
 */
using System.Collections.Generic;
using UnityEngine;

public class Door : MonoBehaviour
{
    public bool open;
    public List<Animator> animator;
    
    private Tile tile;

    public void Start()
    {
        // Rounds world x and z to grid coordinates; a door off the grid is left unregistered.
        tile = Managers.B.grid.Get(new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));
        if(tile != null)
        {
            tile.door = this;
        }
    }

    public void Open()
    {
        open = true;
        animator.ForEach(a => a.SetTrigger("Open"));
    }

    public void Close()
    {
        open = false;
        animator.ForEach(a => a.SetTrigger("Close"));
    }
}
