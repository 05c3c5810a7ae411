// Plays as a player would: points at what it sees through the main camera, clicks, presses keys,
// through the handlers that the Input System's PlayerInput calls on the InputManager, and clicks UI
// controls as the EventSystem would.
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public static partial class Player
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
        // A pointer put to sleep by keys wakes once the mouse has moved for a moment.
        for (int i = 0; i < 10 && !Managers.INPUT.pointerEnabled; i++)
        {
            Managers.INPUT.Point(Ctx(InputActionPhase.Performed, screen));
            EngineHost.Step();
        }
        Managers.INPUT.Point(Ctx(InputActionPhase.Performed, screen));
        EngineHost.Step();
    }

    public static void Click() => Press(Managers.INPUT.Click);

    public static void PressWait() => Press(Managers.INPUT.Wait);

    // Presses and releases a control bound to one of the InputManager's handlers, e.g.
    // Press(Managers.INPUT.Submit), Press(Managers.INPUT.Cancel), Press(Managers.INPUT.Escape).
    public static void Press(Action<InputAction.CallbackContext> handler, object value = null)
    {
        handler(Ctx(InputActionPhase.Performed, value));
        EngineHost.Step();
        handler(Ctx(InputActionPhase.Canceled, value));
        EngineHost.Step();
    }

    // Holds a control down for a number of frames (a stick or wheel at value), then releases it.
    public static void Hold(Action<InputAction.CallbackContext> handler, int frames, object value = null)
    {
        handler(Ctx(InputActionPhase.Started, value));
        handler(Ctx(InputActionPhase.Performed, value));
        EngineHost.Step(frames);
        handler(Ctx(InputActionPhase.Canceled));
        EngineHost.Step();
    }

    // UI controls, clicked as the EventSystem would: only when they are shown and interactable.
    public static bool ClickButton(Button button)
    {
        if (button == null || !button.gameObject.activeInHierarchy || !button.interactable) return false;
        if (button.navigation.mode != Navigation.Mode.None) EventSystem.current?.SetSelectedGameObject(button.gameObject); // pressed: selected, as Selectable.OnPointerDown does
        button.onClick.Invoke();
        EngineHost.Step();
        return true;
    }

    public static void SetToggle(Toggle toggle, bool on)
    {
        toggle.isOn = on;
        EngineHost.Step();
    }

    public static void SetSlider(Slider slider, float value)
    {
        slider.value = value;
        EngineHost.Step();
    }

    // Runs frames until the condition holds (a scene loaded, a menu opened).
    public static bool WaitFor(Func<bool> condition, int maxFrames = 30 * 60) => EngineHost.RunUntil(condition, maxFrames);
}
