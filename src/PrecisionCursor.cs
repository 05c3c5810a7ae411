/*
 * Places a screen-space cursor each frame. While pointer input is enabled it sits at the mouse;
 * otherwise it sits a quarter unit above the assigned unit's feet, projected through
 * Managers.CAM.camRef. With neither, the cursor turns itself off. Enabling replays a scale pop on
 * holder.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.InputSystem;

public class PrecisionCursor : MonoBehaviour
{
    public bool editState;

    public Unit unit;

    public Transform holder;

    public void OnEnable()
    {
        holder.SetScale(1);
        holder.ScaleBy(0.1f, 0.1f, Style.EaseBackOut);
    }

    public void OnDisable()
    {
        this.holder.KillTweens();
    }

    public void Update()
    {
        if (Managers.INPUT.pointerEnabled)
        {
            transform.position = Mouse.current.position.ReadValue();
        }
        else if (unit != null)
        {
            transform.position = Managers.CAM.camRef.WorldToScreenPoint(unit.feet.AddY(0.25f));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
