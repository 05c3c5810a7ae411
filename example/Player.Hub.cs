// The player's hands in the hub: walking the hero to a tile (to talk, pet, pick up, enter), passing
// dialogue lines as they show, and taking the first of the offered cards.
using System.Collections.Generic;
using UnityEngine;

public static partial class Player
{
    // Points at a tile and clicks, then waits until the hero has walked there and may act again.
    public static bool WalkTo(Vector2Int tile)
    {
        if (!WaitForHeroTurn()) return false;
        PointAt(tile);
        Click();
        return WaitFor(() => Managers.HERO.tile.pos == tile && Managers.HERO.turnState != Unit.TurnState.PLAYING, 30 * 20);
    }

    // Passes each line once its input icon shows (clicking, then pressing Submit, in turn), until the
    // dialogue box closes; returns the lines read.
    public static List<string> ReadDialogue()
    {
        var holder = Managers.UI.dialogueHolder;
        var lines = new List<string>();
        WaitFor(() => holder.inDialogue, 30 * 5);
        while (holder.inDialogue && WaitFor(() => holder.canPass || !holder.inDialogue, 30 * 5) && holder.inDialogue)
        {
            lines.Add(holder.text.text);
            Press(lines.Count % 2 == 1 ? Managers.INPUT.Click : Managers.INPUT.Submit);
        }
        return lines;
    }
}
