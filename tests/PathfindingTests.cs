// Path finding on the example room's 7 x 7 ground board (the hero at (1,1), 3 tiles of move):
// the board is changed as the game's data do (a tile's floor or cover kind, its Cover).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public static class Board
{
    public static Tile At(int x, int y) => new Vector2Int(x, y);

    // A cover on the tile, of the data's kind: high cover blocks walking and sight, low only walking.
    public static Tile SetCover(Tile t, TileBuilder.Cover kind)
    {
        var datas = Managers.B.data.coverDatas;
        if (!datas.ContainsKey(kind))
        {
            datas[kind] = ScriptableObject.CreateInstance<TileCoverData>();
            datas[kind].seeThrough = kind == TileBuilder.Cover.Low;
        }
        t.cover = t.gameObject.AddComponent<Cover>();
        t.cover.cover = t.builder.cover = kind;
        t.cover.tiles = new List<Tile> { t };
        return t;
    }

    // Difficult floor (mud): entering it costs twice a ground step.
    public static void SetMud(Tile t)
    {
        var data = ScriptableObject.CreateInstance<TileFloorData>();
        data.costToExit = 2;
        data.moveSpeedMultiplier = 0.5f;
        Managers.B.data.floorDatas[TileBuilder.Floor.Difficult] = data;
        t.builder.floor = TileBuilder.Floor.Difficult;
    }
}

public class PathfindingTests
{
    static string Show(List<Tile> path) => path == null ? "null" : string.Join(" ", path.Select(t => t.pos));

    [Fact]
    public void CheapestPathGoesRoundAWall()
    {
        var room = RoomFixture.Start();
        Board.SetCover(Board.At(1, 2), TileBuilder.Cover.High);
        var path = Pathfinding.CheapestPathTo(room.hero, room.hero.tile, Board.At(1, 3), false);
        Assert.True(path != null, "no path");
        Assert.Equal(new Vector2Int(1, 1), path.First().pos);
        Assert.Equal(new Vector2Int(1, 3), path.Last().pos);
        Assert.DoesNotContain(Board.At(1, 2), path);
        Assert.Equal(2.8f, path.Cost(), 3); // two diagonal steps, the cheapest way round
    }

    [Fact]
    public void CheapestPathGoesRoundMudWhenThatIsCheaper()
    {
        var room = RoomFixture.Start();
        Board.SetMud(Board.At(1, 2));
        var path = Pathfinding.CheapestPathTo(room.hero, room.hero.tile, Board.At(1, 3), false);
        Assert.True(path != null, "no path");
        Assert.DoesNotContain(Board.At(1, 2), path);
        Assert.Equal(2.8f, path.Cost(), 3); // through the mud: 2 + 1 = 3
    }

    [Fact]
    public void NoPathGivesNull()
    {
        var room = RoomFixture.Start();
        for (int x = 0; x < 7; x++) Board.SetCover(Board.At(x, 3), TileBuilder.Cover.High);
        Assert.Null(Pathfinding.CheapestPathTo(room.brute, room.brute.tile, Board.At(4, 5), true));
    }

    [Fact]
    public void ReachableTilesStopAtTheMoveRange()
    {
        var room = RoomFixture.Start();
        var hero = room.hero;
        hero.UpdatePossiblePaths();
        Assert.All(hero.possiblePaths, p => Assert.True(p.First() == hero.tile && p.Cost() <= 3f, Show(p)));
        var reach = hero.tilesInWalkRange.Select(t => t.pos).ToHashSet();
        foreach (Tile t in Managers.B.grid.columns.SelectMany(c => c.tiles).Where(t => t.entity == null))
        {
            int dx = Mathf.Abs(t.x - 1), dy = Mathf.Abs(t.y - 1);
            float cheapest = Mathf.Max(dx, dy) + 0.4f * Mathf.Min(dx, dy); // diagonal steps cost 1.4
            Assert.True(reach.Contains(t.pos) == cheapest <= 3f, $"{t.pos} costs {cheapest}");
        }
    }

    [Fact]
    public void TheLineOfSightEndsAtTheFirstWall()
    {
        var room = RoomFixture.Start();
        Board.SetCover(Board.At(3, 1), TileBuilder.Cover.High);
        Assert.Equal("(1, 1) (2, 1) (3, 1)", Show(room.hero.GetLineOfSightTo(Board.At(6, 1)))); // not the open floor behind it
    }

    [Fact]
    public void ACircleOfAFractionalRadiusHoldsTheTilesWithinIt()
    {
        RoomFixture.Start();
        var circle = GeometryUtils.Circle(Board.At(3, 3), 1.5f);
        Assert.Equal(9, circle.Count);
        Assert.All(circle, t => Assert.True(Vector2Int.Distance(t.pos, new Vector2Int(3, 3)) <= 1.5f, $"{t.pos}"));
    }

    // Keys put the pointer to sleep; one nudge of the mouse, then a click wakes it (that click is
    // swallowed): the scheme turns to Mouse and the next click walks the hero.
    [Fact]
    public void AClickAfterKeysAndAMouseNudgeWakesThePointerAndTheNextClickWalks()
    {
        RoomFixture.Start();
        Assert.True(Player.WaitForHeroTurn());
        Player.Press(Managers.INPUT.NextEnemy); // a key: the pointer sleeps
        Assert.Equal(InputManager.ControlScheme.Keyboard, Managers.INPUT.controlScheme);
        Managers.INPUT.Point(new InputAction.CallbackContext(InputActionPhase.Performed, Vector2.zero)); // one frame: too short to wake it
        EngineHost.Step();
        Player.Click();
        Assert.Equal(InputManager.ControlScheme.Mouse, Managers.INPUT.controlScheme);
        Assert.True(Player.WalkTo(new Vector2Int(2, 1)));
    }
}
