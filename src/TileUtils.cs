/*
 * Static extension helpers for grid tiles: neighbour lookups through Managers.B.grid, where a cell
 * that comes back null is skipped, and camera-relative offsets; alignment and direction tests;
 * feedback overlays, where each Feedback value maps to one colour channel on one of two per-tile
 * renderers and each change refreshes that renderer's camera; the see-behind pass, which finds
 * tiles standing in front of visible or hovered tiles and fades their materials; and a batch
 * altitude tween. The see-behind and feedback paths share state kept on each tile and its
 * materials, such as currSeeBehind and the three channel floats.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;

public static class TileUtils
{
    /// <summary>
    /// Returns up to eight neighbours, scanning columns from (x-1,y-1) to (x+1,y+1); cells the grid
    /// returns null for are left out, so the list can be shorter than eight.
    /// </summary>
    public static List<Tile> AdjacentTiles(this Tile tile)
    {
        List<Tile> tiles = new(8);
        Vector2Int pos = tile.pos;
        Tile t = Managers.B.grid.Get(new Vector2Int(pos.x - 1, pos.y - 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x - 1, pos.y)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x - 1, pos.y + 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x, pos.y - 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x, pos.y + 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x + 1, pos.y - 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x + 1, pos.y)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x + 1, pos.y + 1)); if (t != null) { tiles.Add(t); }
        return tiles;
    }

    /// <summary>
    /// Only the four corner neighbours, with the same null skipping as AdjacentTiles.
    /// </summary>
    public static List<Tile> DiagonalTiles(this Tile tile)
    {
        List<Tile> tiles = new(4);
        Vector2Int pos = tile.pos;
        Tile t = Managers.B.grid.Get(new Vector2Int(pos.x - 1, pos.y - 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x - 1, pos.y + 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x + 1, pos.y - 1)); if (t != null) { tiles.Add(t); }
        t = Managers.B.grid.Get(new Vector2Int(pos.x + 1, pos.y + 1)); if (t != null) { tiles.Add(t); }
        return tiles;
    }

    public static List<Tile> CardinallyAdjacentTiles(this Tile tile)
    {
        // A null tile yields an empty list here, while the other neighbour lookups read tile.pos
        // without a check.
        if (tile == null) return new();
        List<Tile> tiles = new(4);
        Vector2Int pos = tile.pos;
        Tile t = Managers.B.grid.Get(new Vector2Int(pos.x - 1, pos.y)); if (t != null) { tiles.Add(t); }
            t = Managers.B.grid.Get(new Vector2Int(pos.x, pos.y - 1)); if (t != null) { tiles.Add(t); }
            t = Managers.B.grid.Get(new Vector2Int(pos.x, pos.y + 1)); if (t != null) { tiles.Add(t); }
            t = Managers.B.grid.Get(new Vector2Int(pos.x + 1, pos.y)); if (t != null) { tiles.Add(t); }
        return tiles;
    }

    /// <summary>
    /// Six nearby cells chosen by offsets given relative to the camera and turned into grid offsets
    /// by CamOffset, so the set changes as the camera turns. At orientation 0 the offsets are used
    /// as written, e.g. pos+(-1,0), pos+(0,-1) and pos+(-2,-2).
    /// </summary>
    public static List<Tile> TilesInFront(this Tile tile)
    {
        List<Tile> tiles = new(6);
        Tile t = Managers.B.grid.Get(tile.CamOffset(-1, 0)); if (t != null)
        {
            tiles.Add(t);
        }
        t = Managers.B.grid.Get(tile.CamOffset(0, -1)); if (t != null)
        {
            tiles.Add(t);
        }
        t = Managers.B.grid.Get(tile.CamOffset(-1, -1)); if (t != null)
        {
            tiles.Add(t);
        }
        t = Managers.B.grid.Get(tile.CamOffset(-1, -2)); if (t != null)
        {
            tiles.Add(t);
        }
        t = Managers.B.grid.Get(tile.CamOffset(-2, -1)); if (t != null)
        {
            tiles.Add(t);
        }
        t = Managers.B.grid.Get(tile.CamOffset(-2, -2)); if (t != null)
        {
            tiles.Add(t);
        }
        return tiles;
    }

    /// <summary>
    /// Rotates the offset by the negative of the camera orientation in degrees, then rounds to
    /// whole cells before adding, so float noise from the rotation still lands on an exact cell.
    /// </summary>
    public static Vector2Int CamOffset(this Tile tile, int x, int y)
    {
        return tile.pos + ((new Vector2(x, y)).RotateDegrees(-Managers.CAM.GetOrientation())).Round();
    }

    /// <summary>
    /// True only when the tile holds no entity, IsFree holds, any door on it is open and it carries
    /// no unique trigger.
    /// </summary>
    public static bool CanSpawnSomethingOnIt(this Tile tile)
    {
        return (tile.entity == null && tile.IsFree() && (tile.door == null || tile.door.open) && tile.uniqueTrigger == null);
    }

    /// <summary>
    /// True for a shared row or column, including a tile compared with itself.
    /// </summary>
    public static bool IsAligned(this Tile tile, Tile other)
    {
        return (tile.x == other.x || tile.y == other.y);
    }

    /// <summary>
    /// Compares absolute x and y distances, so tiles at (2,5) and (4,3) match; a tile also matches
    /// itself, and cardinal neighbours do not.
    /// </summary>
    public static bool IsDiagonallyAligned(this Tile tile, Tile other)
    {
        return (MathUtils.Abs(tile.x - other.x) == MathUtils.Abs(tile.y - other.y));
    }

    /// <summary>
    /// Normalises the difference, then zeroes any component under 0.5 in size and rounds the rest.
    /// A difference of (3,1) gives about (0.95,0.32) and so (1,0); (2,2) gives about (0.71,0.71)
    /// and so (1,1); the same tile gives a zero vector, which Unity's Normalize leaves at zero, so
    /// (0,0).
    /// </summary>
    public static Vector2Int GetNormalizedDirectionTo(this Tile tile, Tile other)
    {
        Vector2 vec = other.pos - tile.pos;
        vec.Normalize();
        return new Vector2Int{x = (MathUtils.Abs(vec.x) < 0.5f ? 0 : MathUtils.Round(vec.x)), y = (MathUtils.Abs(vec.y) < 0.5f ? 0 : MathUtils.Round(vec.y))};
    }

    /// <summary>
    /// Same snapping as GetNormalizedDirectionTo, applied to a raw grid vector instead of the
    /// difference between two tiles.
    /// </summary>
    public static Vector2Int GetNormalizedIntVectorDirection(Vector2Int vector)
    {
        Vector2 vec = vector;
        vec.Normalize();
        return new Vector2Int{x = (MathUtils.Abs(vec.x) < 0.5f ? 0 : MathUtils.Round(vec.x)), y = (MathUtils.Abs(vec.y) < 0.5f ? 0 : MathUtils.Round(vec.y))};
    }

    #region FEEDBACK

    /// <summary>
    /// Each value encodes renderer and channel: GetRendererIndex gives (value+2)/3 and GetChannel
    /// gives value-3*(index-1). Fog, Move and Grass land on renderer 1 as Red, Green and Blue;
    /// Cover, Attack and CoverLow on renderer 2 in the same order. A value 7 would map to index 3,
    /// for which GetRenderer returns null.
    /// </summary>
    public enum Feedback { None = 0, Fog = 1, Move = 2, Grass = 3, Cover = 4, Attack = 5, CoverLow = 6 }
    public enum Channel { None = 0, Red = 1, Green = 2, Blue = 3 }

    /// <summary>
    /// For None, or a tile lacking that renderer, the renderer is null and 0 is returned.
    /// </summary>
    public static float GetFeedback(this Tile tile, Feedback feedback)
    {
        return tile.GetRenderer(feedback).GetFeedback(feedback.GetChannel());
    }
    public static float GetFeedback(this Renderer renderer, Channel channel)
    {
        return renderer == null ? 0 : renderer.sharedMaterial.GetFloat(channel.GetName());
    }
    /// <summary>
    /// Clamps to 0..1 and writes the channel, then keeps the renderer's object active only while
    /// some channel is above zero, so clearing the last overlay hides it. A missing renderer
    /// returns before the camera refresh.
    /// </summary>
    public static void SetFeedback(this Tile tile, Feedback feedback, float value)
    {
        int index = feedback.GetRendererIndex();
        Channel channel = feedback.GetChannel();

        Renderer renderer = tile.GetRenderer(index);
        if (renderer == null) return;
        renderer.SetFeedback(channel, value.Clamp01());
        renderer.gameObject.SetActive(renderer.AnyFeedbackActive());

        UpdateCamera(index);
    }
    /// <summary>
    /// Groups pairs by renderer so each renderer is written, shown or hidden and its camera
    /// refreshed once rather than once per pair. Pairs in a group are written in order, so a
    /// feedback listed twice keeps the later value; visibility is read back from all three
    /// channels, including ones not in this batch.
    /// </summary>
    public static void SetMultipleFeedbacks(this Tile tile, (Feedback feedback, float value)[] feedbacks)
    {
        foreach (var groupedFeedbacks in feedbacks.GroupBy(fb => fb.feedback.GetRendererIndex()))
        {
            int index = groupedFeedbacks.Key;
            Renderer renderer = tile.GetRenderer(index);

            if (renderer == null) continue;

            Material material = renderer.material;
            foreach (var (feedback, value) in groupedFeedbacks)
            {
                Channel channel = feedback.GetChannel();
                material.SetFloat(channel.GetName(), value.Clamp01());
            }

            bool active = (material.GetFloat(Channel.Red.GetName()) > 0
                        || material.GetFloat(Channel.Green.GetName()) > 0
                        || material.GetFloat(Channel.Blue.GetName()) > 0);

            renderer.gameObject.SetActive(active);

            UpdateCamera(index);
        }
    }
    /// <summary>
    /// Writes the raw value without clamping; the tile-level setters clamp before calling.
    /// </summary>
    public static void SetFeedback(this Renderer renderer, Channel channel, float value)
    {
        renderer?.material?.SetFloat(channel.GetName(), value);
    }
    public static bool AnyFeedbackActive(this Renderer renderer)
    {
        return renderer.GetFeedback(Channel.Red) > 0 || renderer.GetFeedback(Channel.Green) > 0 || renderer.GetFeedback(Channel.Blue) > 0;
    }

    /// <summary>
    /// Renderer 1 overlays refresh the fog/move camera and renderer 2 overlays the danger-zone
    /// camera; any other index has nothing to refresh.
    /// </summary>
    private static void UpdateCamera(int index)
    {
        switch(index)
        {
            case 1: Managers.CAM.UpdateFogMoveCamera(); break;
            case 2: Managers.CAM.UpdateDangerZoneCamera(); break;
            default: break;
        }
    }

    /// <summary>
    /// Integer division groups values in threes: 1 to 3 give 1, 4 to 6 give 2, None gives 0.
    /// </summary>
    public static int GetRendererIndex(this Feedback feedback) => ((int)feedback+2)/3;
    public static Renderer GetRenderer(this Tile tile, Feedback feedback)
    {
        return GetRenderer(tile, GetRendererIndex(feedback));
    }
    public static Renderer GetRenderer(this Tile tile, int index)
    {
        return index switch {
            1 => tile.feedbackRenderer,
            2 => tile.feedbackRenderer2,
            _ => null
        };
    }
    /// <summary>
    /// Subtracts three per earlier renderer; for None this yields 3 (Blue), but its index 0
    /// resolves to no renderer.
    /// </summary>
    public static Channel GetChannel(this Feedback feedback) => (Channel)((int)feedback-3*(GetRendererIndex(feedback)-1));
    public static string GetName(this Channel channel) => channel switch { Channel.Red => "_red", Channel.Green => "_green", Channel.Blue => "_blue", _ => ""};

    #endregion
    #region SEE BEHIND

    /// <summary>
    /// Runs only when Managers.U exists and the hero stands on a tile. The first pass collects
    /// every non-see-through tile in front of a triggering tile, plus its segmented cover parent;
    /// the second sets each non-see-through tile of the hero's area on or off by membership, so
    /// tiles no longer in front fade back. Collected tiles outside the area are not set here, and
    /// every segmented cover on the board is set, not only nearby ones.
    /// </summary>
    public static void UpdateSeebehind()
    {
        if (Managers.U == null || Managers.HERO?.tile == null)
        {
            return;
        }
        Managers.HERO.player.lastSeeBehindUpdate = Time.time;
        Managers.HERO.player.needUpdateSeeBehind = false;
        var tiles = GeometryUtils.Square(Managers.HERO.tile, 10).NotNull();
        HashSet<Tile> activateSeeBehind = new();
        HashSet<SegmentedCover> triggerSeebehind = new();
        foreach (var t in tiles)
        {
            if (t.TriggersSeeBehind())
            {
                foreach (var u in t.TilesInFront().NotNull())
                {
                    if (!u.seeThrough)
                    {
                        activateSeeBehind.Add(u);
                        var u_seg = u.cover?.segmentedParent;
                        if (u_seg != null)
                        {
                            triggerSeebehind.Add(u_seg);
                        }
                    }
                }
            }
        }
        foreach (var t in tiles)
        {
            if (!t.seeThrough)
            {
                SetSeeBehindActive(t, activateSeeBehind.Contains(t));
            }
        }
        foreach (var s in Managers.B.segmentedCovers)
        {
            s.SetSeebehindActive(triggerSeebehind.Contains(s));
        }
    }
    /// <summary>
    /// A tile triggers when its entity is visible, it is the hovered tile, or it carries a unique
    /// trigger that does not opt out; null never triggers.
    /// </summary>
    public static bool TriggersSeeBehind(this Tile t)
    {
        if (t == null) return false;
        return (t.entity?.GetVisible() == true || t == Managers.CONTROLS.hoveredTile || (t.uniqueTrigger != null && !t.uniqueTrigger.preventSeeBehind));
    }

    /// <summary>
    /// Returns when currSeeBehind already matches, so repeated passes do not restart tweens.
    /// Renderers under visualsHolder and any prop are merged without duplicates, and only materials
    /// with a _seeBehind float not already clearly at the target 0 or 1 are tweened over 0.25 s.
    /// </summary>
    public static void SetSeeBehindActive(this Tile tile, bool active)
    {
        if (tile.currSeeBehind == active) return;
        tile.currSeeBehind = active;

        var materials = tile.visualsHolder.GetComponentsInChildren<Renderer>()
                .Union(tile.prop == null ? (IEnumerable<Renderer>)new List<Renderer>() : tile.prop.GetComponentsInChildren<Renderer>())
                .NotNull()
                .SelectMany(r => r?.materials)
                .NotNull()
                .Where(m => m.HasFloat("_seeBehind"))
                .Where(m => m.GetFloat("_seeBehind").IsClearlyNot(active.ToInt()));

        materials.ForEach(m => m.TweenMaterialParamTo("_seeBehind", active.ToInt(), 0.25f, style: Style.EaseInOut));
    }
    /// <summary>
    /// Unlike SetSeeBehindActive it accepts null, skips the currSeeBehind comparison and sets every
    /// matching material at once, bringing materials and flag into step.
    /// </summary>
    public static void SetSeeBehindInstantly(this Tile tile, bool active)
    {
        if (tile == null) return;
        tile.currSeeBehind = active;

        var materials = tile.visualsHolder.GetComponentsInChildren<Renderer>()
                .Union(tile.prop == null ? (IEnumerable<Renderer>)new List<Renderer>() : tile.prop.GetComponentsInChildren<Renderer>())
                .NotNull()
                .SelectMany(r => r?.materials)
                .NotNull()
                .Where(m => m.HasFloat("_seeBehind"));

        materials.ForEach(m => m.SetFloat("_seeBehind", active.ToInt()));
    }

    #endregion

    /// <summary>
    /// The sink check is made once from the target altitude: at, about or below deepWaterAltitude,
    /// each tile gets PrepareToSink right after its tween starts. instant only shortens the tween
    /// to zero length.
    /// </summary>
    public static void TweenAltitudeTo(this List<Tile> tiles, float altitude, bool instant = false)
    {
        bool shouldSink = altitude.IsAboutOrLowerThan(Managers.B.data.deepWaterAltitude);
        foreach (var t in tiles)
        {
            t.tideTween.Start(altitude, (instant ? 0 : 0.5f), Style.EaseInOut);
            if (shouldSink)
            {
                t.PrepareToSink();
            }
        }
    }
}
