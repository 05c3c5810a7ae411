// Plays as a player would: points at what it sees through the main camera, clicks, presses Wait,
// through the handlers that the Input System's PlayerInput calls on the InputManager.
using UnityEngine;
using UnityEngine.InputSystem;

public static class Player
{
    static InputAction.CallbackContext Ctx(InputActionPhase phase, object value = null) => new InputAction.CallbackContext(phase, value);

    public static bool HeroAwaitsInput => Managers.U?.playingUnit != null && Managers.U.playingUnit == Managers.HERO
        && Managers.HERO.turnState == Unit.TurnState.AWAITING_INPUTS && Managers.INPUT.TopLayer() == Managers.INPUT.combat;

    // Runs frames until the hero may act, then half a second more, as a player looks before acting.
    public static bool WaitForHeroTurn(int maxFrames = 30 * 120)
    {
        bool ok = EngineHost.RunUntil(() => HeroAwaitsInput, maxFrames);
        EngineHost.Step(15);
        return ok && HeroAwaitsInput;
    }

    public static void PointAt(Vector2Int tile)
    {
        Vector2 screen = Managers.CAM.camRef.WorldToScreenPoint(new Vector3(tile.x, 0, tile.y));
        Mouse.current.position.value = screen;
        Managers.INPUT.Point(Ctx(InputActionPhase.Performed, screen));
        EngineHost.Step();
    }

    public static void Click()
    {
        Managers.INPUT.Click(Ctx(InputActionPhase.Performed));
        EngineHost.Step();
        Managers.INPUT.Click(Ctx(InputActionPhase.Canceled));
        EngineHost.Step();
    }

    public static void PressWait()
    {
        Managers.INPUT.Wait(Ctx(InputActionPhase.Performed));
        EngineHost.Step();
        Managers.INPUT.Wait(Ctx(InputActionPhase.Canceled));
        EngineHost.Step();
    }
}
