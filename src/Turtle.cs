/*
 * Plays the turtle-petting sequence: pause the level, block input, zoom and animate, then on
 * timers unzoom, resume and step the hero away. FinishCelebration spawns the effect and records
 * the pet.
 */
using System.Collections.Generic;
using UnityEngine;
using Renrovio.CoolUtils;

public class Turtle : MonoBehaviour
{
    public Animator turtleAnimator;
    public GameObject celebrationFX;

    Tile tile;

    void Start()
    {
        // Rounds world x and z to a grid key, e.g. position (3.4, 0, 7.6) gives tile (3, 8).
        if (tile == null)
        {
            tile = Managers.B.grid.Get(new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));
        }
    }

    public void Pet()
    {
        Managers.L.RequestPause();
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
        Managers.CAM.CelebrationZoom();
        Managers.HERO.SetAnimState(Unit.AnimState.PET);
        Managers.HERO.LookTowards(tile);
        turtleAnimator.SetTrigger("PET");

        // Timeline from the pet: celebration at 1.5 s; unzoom, resume and hero move at 2.0 s;
        // standby input released at 2.5 s, after the hero has started moving.
        DelayUtils.Wait(this, 1.5f, () =>
        {
            turtleAnimator.SetTrigger("CELEBRATION");

            DelayUtils.Wait(this, .5f, () =>
            {
                Managers.CAM.CelebrationUnzoom();
                Managers.L.RequestResume(false);
                MoveHero();
            });

            DelayUtils.Wait(this, 1f, () =>
            {
                Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
            });
        });
    }

    public void MoveHero()
    {
        // Two-tile path from the hero's tile to the one at +1 on x.
        List<Tile> path = new List<Tile>() { Managers.HERO.tile, Managers.B.grid.Get(Managers.HERO.tile.pos + Vector2Int.right) };
        Managers.HERO.MoveAlongPath(path, true);
    }

    public void FinishCelebration()
    {
        Instantiate(celebrationFX, transform.position, Quaternion.identity, transform);
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.TURTLE_PET);

        // TURTLE_PET_DAYS is bumped only while the current run's value reads 0.
        if (AchievementUtils.Get(Managers.S.currentRun.achievements, Achievements.Type.TURTLE_PET_DAYS) == 0)
        {
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.TURTLE_PET_DAYS);
        }
    }
}
