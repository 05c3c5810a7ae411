// Attack hits in the example room: the hero (1,1, precision 95) aims as its hover does
// (GetPlayerAttack, UpdateHits); the gunner (5,5) fires at the hero as its turn does
// (GetTileAttack, the attack data's losBehavior, UpdateHits(false)). 3 precision lost per tile
// beyond 1.5.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AttackHitsTests
{
    /// <summary>
    /// Builds the hero's attack as hovering the target tile does, then fixes the roll and
    /// recomputes the hits, so each test picks hit or miss through the roll: here a roll below
    /// displayedPrecision hits (77 against 87), one above it misses (90 against 87).
    /// </summary>
    static Attack Aim(Tile target, int roll)
    {
        Managers.S.settingSave.gameplay.assistedAim = false; // its bonus would add to the real roll's precision
        var a = AttackUtilsPlayer.GetPlayerAttack(target);
        a.rng = roll;
        a.UpdateHits();
        return a;
    }

    /// <summary>
    /// Single throws unless the unit appears exactly once among the hits, so a missing or doubled
    /// hit fails the test here.
    /// </summary>
    static Attack.HitResult ResultOn(Attack a, Unit u) => a.entityHits.Single(h => h.target == (IDamageableEntity)u).result;

    [Fact]
    public void LowCoverLowersPrecisionAndBlocksTheRollsItCosts()
    {
        var room = RoomFixture.Start();
        Managers.U.data.coverEvasionBonus = 30;
        Managers.U.data.coverAngle = 90;
        var open = Aim(room.brute.tile, 77); // brute at (5,1): 4 tiles, 8 lost
        Assert.Equal(87, open.displayedPrecision);
        Assert.Equal(Attack.HitResult.Successful, ResultOn(open, room.brute));
        Assert.True(open.isSuccessful);

        var cover = Board.SetCover(Board.At(4, 1), TileBuilder.Cover.Low);
        var covered = Aim(room.brute.tile, 77);
        // Low cover takes 30 from 87, leaving 57; roll 77 lies between 57 and 87, a roll only the
        // cover took away, so the result is Blocked rather than Missed, the cover is among the
        // hits and no main target is left.
        Assert.Equal(87 - 30, covered.displayedPrecision);
        Assert.Equal(Attack.HitResult.Blocked, ResultOn(covered, room.brute));
        Assert.Contains(covered.coverHits, h => h.target == cover);
        Assert.False(covered.isSuccessful);
        Assert.Null(covered.mainTarget);
    }

    [Fact]
    public void FlankingPrecisionAddsOnlyToAShotAtATargetOutOfCover()
    {
        var room = RoomFixture.Start();
        Managers.U.data.coverEvasionBonus = 30;
        Managers.U.data.coverAngle = 90;
        Managers.S.currentRun.AddAdvancedStat(PowerEffectChangeStat.AdvancedStat.PrecisionIfFlanking, 5); // as a power's stat effect adds it
        // Out of cover the flanking stat adds its 5 to 87, giving 92; with low cover on the line
        // the shot falls to 87 − 30 = 57, without the 5.
        Assert.Equal(87 + 5, Aim(room.brute.tile, 0).displayedPrecision);
        Board.SetCover(Board.At(4, 1), TileBuilder.Cover.Low);
        Assert.Equal(87 - 30, Aim(room.brute.tile, 0).displayedPrecision);
    }

    [Fact]
    public void HighCoverOnTheLineBlocksEveryShot()
    {
        var room = RoomFixture.Start();
        var wall = Board.SetCover(Board.At(3, 1), TileBuilder.Cover.High);
        var a = Aim(room.brute.tile, 0);
        // High cover on the line drops the shown precision to 0 and blocks the shot whatever the
        // roll.
        Assert.Equal(0, a.displayedPrecision);
        Assert.Equal(Attack.HitResult.Blocked, ResultOn(a, room.brute));
        Assert.Contains(a.coverHits, h => h.target == wall);
    }

    [Fact]
    public void DistanceLowersPrecisionAndMissesTheRollsItCosts()
    {
        var room = RoomFixture.Start();
        var far = Aim(room.brute.tile, 90); // 4 tiles: 8 lost
        room.brute.SetTile(Board.At(3, 1));
        var near = Aim(room.brute.tile, 90); // 2 tiles: 2 lost
        // The same roll of 90 misses at 87 (4 tiles) and hits at 93 (2 tiles); a cost from
        // distance gives Missed, where cover gave Blocked.
        Assert.Equal(87, far.displayedPrecision);
        Assert.Equal(93, near.displayedPrecision);
        Assert.Equal(Attack.HitResult.Missed, ResultOn(far, room.brute));
        Assert.Equal(Attack.HitResult.Successful, ResultOn(near, room.brute));
    }

    // The gunner fires at the hero with the brute, its ally, half way on the line.
    static List<Unit> GunnerHits(CombatRoom.Handles room, Attack.LOSBehavior los, bool friendlyFire, bool canDamageThemself = false)
    {
        // Puts the brute on (3,3), midway on the diagonal from the gunner at (5,5) to the hero at
        // (1,1), only when it is not there already.
        if (room.brute.tile != Board.At(3, 3)) room.brute.SetTile(Board.At(3, 3));
        var data = room.gunner.currentAttackData;
        data.losBehavior = los;
        data.friendlyFire = friendlyFire;
        data.canDamageThemself = canDamageThemself;
        EnemyUtils.GetTileAttack(room.gunner.ai);
        var a = room.gunner.attack;
        a.losBehavior = data.losBehavior;
        a.UpdateHits(false);
        // The tests below compare this list in order, shooter outward: gunner, brute, hero.
        return a.entityHits.Select(h => (Unit)h.target).ToList();
    }

    [Fact]
    public void TargetHitsOnlyTheAimedTile()
    {
        var room = RoomFixture.Start();
        Assert.Equal(new[] { room.hero }, GunnerHits(room, Attack.LOSBehavior.Target, true));
    }

    [Fact]
    public void AllHitsTheLineAlliesOnlyWithFriendlyFireAndTheShooterOnlyIfItMay()
    {
        var room = RoomFixture.Start();
        Assert.Equal(new[] { room.hero }, GunnerHits(room, Attack.LOSBehavior.All, false));
        Assert.Equal(new[] { room.brute, room.hero }, GunnerHits(room, Attack.LOSBehavior.All, true));
        Assert.Equal(new[] { room.gunner, room.brute, room.hero }, GunnerHits(room, Attack.LOSBehavior.All, true, true));
    }

    [Fact]
    public void FirstAndLastHitTheNearestAndFarthestUnitThatMayBeHit()
    {
        var room = RoomFixture.Start();
        // First takes the brute when friendly fire lets it be hit; without friendly fire the brute
        // is passed over, so the hero is the nearest unit that may be hit; Last takes the hero,
        // the farthest.
        Assert.Equal(new[] { room.brute }, GunnerHits(room, Attack.LOSBehavior.First, true));
        Assert.Equal(new[] { room.hero }, GunnerHits(room, Attack.LOSBehavior.First, false));
        Assert.Equal(new[] { room.hero }, GunnerHits(room, Attack.LOSBehavior.Last, true));
    }
}
