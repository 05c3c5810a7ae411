/*
 * Chooses a cursor kind from game state each frame and shows it either as an in-game object under
 * cursorHolder or as the OS cursor, depending on changeOSCursor. Update calls UpdateCursor while
 * the pointer is enabled and HideCursor otherwise. UpdateCursor keeps the holder on the mouse and
 * swaps visuals only when the computed type differs from previousCursorType, so resetting that
 * field to None forces the next refresh. In a cutscene the cursor hides after half a second
 * without movement. The static pair sets the lock mode separately.
 */
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.UI;

public class CursorManager : MonoBehaviour
{
	/// <summary>
	/// ComputeCursorType never returns NeverOpenedTooltip or None. Both map to no object and no
	/// texture, and GetHotspot falls back to defaultHotspot for them.
	/// </summary>
	public enum CursorType
	{
		Default,
		Attack,
		Interact,
		Blind,
		Wait,
		NeverOpenedTooltip,
		None,
		CantShoot,
		OutOfAmmo,
	}

	// set in inspector
	[NotNull] public bool inCutscene = false;
	[NotNull] public bool changeOSCursor = false;


	// set in code
	[NotNull] [HideInInspector] public bool editState = false;
	[NotNull] [HideInInspector] public GameObject currentCursor = null;
	[NotNull] [HideInInspector] public TooltipTrigger currentTooltipTrigger = null;
	[NotNull] [HideInInspector] public CursorType cursorType = CursorType.Default;
	[NotNull] [HideInInspector] public CursorType previousCursorType = CursorType.Default;
	[NotNull] public Texture2D defaultCursorTexture;
	[NotNull] public Vector2 defaultHotspot;
	[NotNull] public Texture2D attackCursorTexture;
	[NotNull] public Vector2 attackHotspot;
	[NotNull] public Texture2D interactCursorTexture;
	[NotNull] public Vector2 interactHotspot;
	[NotNull] public Texture2D blindCursorTexture;
	[NotNull] public Vector2 blindHotspot;
	[NotNull] public Texture2D waitCursorTexture;
	[NotNull] public Vector2 waitHotspot;
	[NotNull] public Texture2D cantShootCursorTexture;
	[NotNull] public Vector2 cantShootHotspot;
	[NotNull] public Texture2D outOfAmmoCursorTexture;
	[NotNull] public Vector2 outOfAmmoHotspot;
	[NotNull] public Texture2D neverOpenedTooltipCursorTexture;
	[NotNull] public Vector2 tooltipHotspot;

	[HideInInspector] public Transform cursorHolder;
	[HideInInspector] public GameObject defaultCursor;
	[HideInInspector] public GameObject attackCursor;
	[HideInInspector] public GameObject interactCursor;
	[HideInInspector] public GameObject blindCursor;
	[HideInInspector] public GameObject waitCursor;
	[HideInInspector] public GameObject cantShootCursor;
	[HideInInspector] public GameObject outOfAmmoCursor;
	[HideInInspector] public GameObject neverOpenedTooltipCursor;
	[HideInInspector] public GameObject tooltipIndicator;


	/// <summary>
	/// Seconds the mouse has stayed still. Any movement resets it to 0.
	/// </summary>
	private float cursorDidntMoveCounter = 0;

	/// <summary>
	/// In in-game mode the OS cursor is hidden while this component is enabled and shown again when
	/// it is disabled.
	/// </summary>
	public void OnEnable() { if (!changeOSCursor) SetOSCursorVisible(false); }
	public void OnDisable() { if (!changeOSCursor) SetOSCursorVisible(true); }

	public void OnApplicationFocus(bool hasFocus)
	{
		// In in-game mode the OS cursor shows only while the window is unfocused. In OS mode the
		// current texture is reapplied on focus and the default is restored on losing focus.
		if (!changeOSCursor) SetOSCursorVisible(!hasFocus);
		else
		{
			if (hasFocus)
			{
				var cursorTexture = GetCurrentCursorTexture();
				var hotspot = GetHotspot();
				SetOSCursor(cursorTexture, hotspot);
			}
			else
			{
				ResetOSCursor();
			}
		}
	}

	public void Start()
	{
		if (changeOSCursor)
		{
			SetCursor(null);
			// ComputeCursorType never yields None, so the first UpdateCursor always sees a change
			// and applies a cursor.
			cursorType = CursorType.None;
			previousCursorType = CursorType.None;
		}
	}

	public void Update()
	{
		if (Managers.INPUT?.pointerEnabled == true)
		{
			UpdateCursor();
		}
		else
		{
			HideCursor();
		}
	}

	public void HideCursor()
	{
		SetCursor(null, true);
		ResetOSCursor();
		SetOSCursorVisible(false);
		// Resetting to None makes the cursor reappear as soon as the pointer is re-enabled.
		previousCursorType = CursorType.None;
	}

	public void UpdateCursor(bool force = false)
	{
		// The holder's old position is compared before it moves, so the counter measures how long
		// the mouse has been still.
		if (cursorHolder.position == Input.mousePosition) cursorDidntMoveCounter += Time.deltaTime;
		else cursorDidntMoveCounter = 0;
		cursorHolder.position = Input.mousePosition;

		// While unfocused, the holder keeps tracking the mouse, but the type and visuals stay
		// frozen.
		if (!Application.isFocused) return;

		cursorType = ComputeCursorType();

		// Setting both types to None means the first movement, which zeroes the counter, brings
		// the proper cursor back.
		if (cursorDidntMoveCounter > 0.5f && inCutscene)
		{
			SetCursor(null);
			SetOSCursor(null, Vector2.zero);
			cursorType = CursorType.None;
			previousCursorType = CursorType.None;
			return;
		}

		if (previousCursorType != cursorType || force)
		{
			if (changeOSCursor)
			{
				var cursorTexture = GetCurrentCursorTexture();
				var hotspot = GetHotspot();
				SetOSCursor(cursorTexture, hotspot);
			}
			else
			{
				SetCursor(GetCurrentCursor());
			}
			previousCursorType = cursorType;
		}
	}

	public GameObject GetCurrentCursor()
	{
		return cursorType switch
		{
			CursorType.Default => defaultCursor,
			CursorType.Attack => attackCursor,
			CursorType.Interact => interactCursor,
			CursorType.Blind => blindCursor,
			CursorType.Wait => waitCursor,
			CursorType.CantShoot => cantShootCursor,
			CursorType.OutOfAmmo => outOfAmmoCursor,
			_ => null,
		};
	}

	public Texture2D GetCurrentCursorTexture()
	{
		return cursorType switch
		{
			CursorType.Default => defaultCursorTexture,
			CursorType.Attack => attackCursorTexture,
			CursorType.Interact => interactCursorTexture,
			CursorType.Blind => blindCursorTexture,
			CursorType.Wait => waitCursorTexture,
			CursorType.CantShoot => cantShootCursorTexture,
			CursorType.OutOfAmmo => outOfAmmoCursorTexture,
			_ => null,
		};
	}

	public Vector2 GetHotspot()
	{
		return cursorType switch
		{
			CursorType.Default => defaultHotspot,
			CursorType.Attack => attackHotspot,
			CursorType.Interact => interactHotspot,
			CursorType.Blind => blindHotspot,
			CursorType.Wait => waitHotspot,
			CursorType.CantShoot => cantShootHotspot,
			CursorType.OutOfAmmo => outOfAmmoHotspot,
			_ => defaultHotspot,
		};
	}

	/// <summary>
	/// Checks run in priority order and the first match wins. Example: an enemy standing in fog
	/// shows Blind, not Attack. For a damageable target, out-of-ammo outranks out-of-range, which
	/// outranks Attack.
	/// </summary>
	public CursorType ComputeCursorType()
	{
		if (Managers.L == null || Managers.U == null || Managers.L.combatInputDisabled)
			return CursorType.Default;
		if (!Managers.B.freeMove && Managers.HERO.turnState != Unit.TurnState.AWAITING_INPUTS)
			return CursorType.Wait;
		if (Managers.UI.hoveringButton)
			return CursorType.Default;
		if (Managers.CONTROLS.hoveredTile?.isInFog == true)
			return CursorType.Blind;
		// In free movement, positions beyond freeMoveMaxMovement from the hero count as blind.
		if (Managers.B.freeMove && Managers.CONTROLS.hoveredPos.DistanceTo(Managers.HERO) > Managers.B.data.freeMoveMaxMovement)
			return CursorType.Blind;
		if (Managers.CONTROLS.hoveredEntity is IDamageableEntity)
		{
			if (Managers.HERO.player.OutOfAmmo())
				return CursorType.OutOfAmmo;
			if (Managers.HERO.player.OutOfRange(Managers.CONTROLS.hoveredEntity))
				return CursorType.CantShoot;
			return CursorType.Attack;
		}
		if (Managers.CONTROLS.hoveredTile?.uniqueTrigger != null)
			return CursorType.Interact;
		return CursorType.Default;
	}

	/// <summary>
	/// Does nothing in OS mode. Otherwise it deactivates the previous object, activates the new one
	/// and moves tooltipIndicator onto it. A null cursor leaves nothing active.
	/// </summary>
	public void SetCursor(GameObject cursor, bool force = false)
	{
		if (changeOSCursor) return;
		if (cursor == currentCursor) return;

		if (currentCursor) currentCursor.SetActive(false);

		currentCursor = cursor;
		if (currentCursor == null) return;

		currentCursor.SetActive(true);
		tooltipIndicator.transform.localPosition = currentCursor.transform.localPosition;
	}

	public void SetOSCursor(Texture2D cursor, Vector2 hotspot)
	{
		// A null texture only hides the OS cursor and leaves the last texture assigned.
		SetOSCursorVisible(cursor != null);
		if (cursor != null) Cursor.SetCursor(cursor, hotspot, CursorMode.Auto);
	}

	public void ResetOSCursor()
	{
		Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
	}

	public void SetOSCursorVisible(bool visible)
	{
		Cursor.visible = visible;
	}

	public static void UpdateCursorLock()
	{
		Cursor.lockState = GetCursorLock();
	}

	/// <summary>
	/// The cursor is confined only when combat is the top input layer and both the build config and
	/// the player's setting enable locking.
	/// </summary>
	public static CursorLockMode GetCursorLock()
	{
		if (Managers.INPUT == null) return CursorLockMode.None;
		if (Managers.INPUT.TopLayer() != Managers.INPUT?.combat) return CursorLockMode.None;
		if (!Managers.S.buildData.gameConfig.lockCursor) return CursorLockMode.None;
		if (!Managers.S.settingSave.gameplay.lockCursor) return CursorLockMode.None;
		return CursorLockMode.Confined;
	}
}
