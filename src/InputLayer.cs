/*
 * Base input handler for one screen or mode. InputManager forwards each input action to whichever
 * layer is on top, and calls OnLayerChange on every layer whenever the layer stack changes.
 * Pointer actions put the manager into pointer mode and clear the UI selection. Directional moves
 * leave pointer mode and select the layer's first element. Subclasses supply their canvas group,
 * first-selected object and scroll rect by overriding the getters, which return null by default.
 * While a layer is on top, Update keeps its selected element inside the scroll rect's viewport.
 */
using System.Linq;
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Button = UnityEngine.UI.Button;

public abstract class InputLayer : MonoBehaviour
{
    public UnityEvent OnBecomeTopLayer;
    
    public virtual void Update()
    {
        // Only the top layer runs the auto-scroll check, so hidden layers never move their scroll
        // rects.
        if (Managers.INPUT.IsTopLayer(this)) CheckForScroll();
    }
    
    public virtual void OnLayerChange()
    {
        // A layer without a canvas group returns here, so it never fires OnBecomeTopLayer either.
        if (GetCanvasGroup() == null) return;
        GetCanvasGroup().interactable = Managers.INPUT.IsTopLayer(this);
        if(Managers.INPUT.IsTopLayer(this)) OnBecomeTopLayer.Invoke();
    }
    public virtual void Point(Vector2 value)
    {
        Managers.INPUT.SetPointerMode(true);
        // Pointer movement drops any keyboard or gamepad selection, so hover alone drives the UI
        // while the pointer is in use.
        DeselectUI();
    }
    public virtual void Click()
    {
        Managers.INPUT.SetPointerMode(true);
    }
    public virtual void ClickUp()
    {
        Managers.INPUT.SetPointerMode(true);
    }
    public virtual void Move(Vector2Int value)
    {
        Managers.INPUT.SetPointerMode(false);
        SelectUI();
    }
    public virtual void Submit() {}
    public virtual void SubmitUp() {}
    public virtual void Cancel() {}
    public virtual void CancelUp() {}
    /// <summary>
    /// By default Escape opens the pause menu. Subclasses override this to close themselves
    /// instead.
    /// </summary>
    public virtual void Escape() { Menu(); }
    public virtual void EscapeUp() {}
    public virtual void Menu()
    {
        Managers.UI?.pauseMenu?.Open();
    }
    public virtual void ViewBuild()
    {
        if (Managers.UI == null) return;

        var weaponInfo = Managers.UI.hUD.weaponIcon?.gameObject;

        // Build viewing needs a visible weapon icon. Selecting that icon after opening the pause
        // menu puts focus on it, which is one of the cases IsViewingBuild detects.
        if (weaponInfo == null || !weaponInfo.activeSelf) return;
        
        Managers.UI.pauseMenu.Open();
        EventSystem.current.SetSelectedGameObject(weaponInfo);
    }

    public virtual void ResetToHero()
    {
    }

    public virtual void NextEnemy()
    {
        Managers.INPUT.SetPointerMode(false);
    }
    public virtual void PreviousEnemy()
    {
        Managers.INPUT.SetPointerMode(false);
    }
    public virtual void Wait()
    {
    }
    public virtual void Scroll(float f)
    {
        if (GetScrollRect() == null) return;
        if(!GetScrollRect().gameObject.activeInHierarchy) return;
        
        // The raw scroll value is forwarded. InputManager sends it every frame, including zero.
        GetScrollRect().DiscreteScroll(f);
    }
    public virtual void PanCamera(Vector2 value) {}
    public virtual void ZoomCamera(float value) {}
    public virtual void OrientCamera(float value) {}
    public virtual void Cheat() {}
    public virtual CanvasGroup GetCanvasGroup()
    {
        return null;
    }
    public virtual GameObject GetFirstSelected()
    {
        return null;
    }
    public virtual ScrollRect GetScrollRect()
    {
        return null;
    }
    public virtual void DeselectUI()
    {
        EventSystem.current?.SetSelectedGameObject(null);
    }
    public virtual void SelectUI()
    {
        var toSelect = GetFirstSelected();
        if (toSelect == null) return;

        // An existing usable selection is kept, so successive moves navigate from it instead of
        // snapping back to the first element.
        if(NeedSelectUI()) EventSystem.current?.SetSelectedGameObject(toSelect);
    }

    /// <summary>
    /// Returns true when there is no usable selection: nothing selected, the selection is inactive,
    /// it has no Selectable, or its navigation mode is None.
    /// </summary>
    public bool NeedSelectUI()
    {
        var selected = EventSystem.current?.currentSelectedGameObject;
            if(selected == null) return true;
            if(!selected.activeInHierarchy) return true;
            
            var selectable = selected.GetComponent<Selectable>();
            if (selectable == null) return true;

            if (selectable.navigation.mode == Navigation.Mode.None) return true;
        return false;
    }

    /// <summary>
    /// Remembers the element last checked, so the viewport correction runs once per selection
    /// change rather than every frame.
    /// </summary>
    RectTransform previousSelected;
    
    public void CheckForScroll()
    {
        // When NeedSelectUI is false, a selected object exists, so the dereference below has
        // something to work on.
        if(NeedSelectUI()) return;

        var selected = EventSystem.current?.currentSelectedGameObject.GetComponent<RectTransform>();
        if(selected == null) return;
        if(selected == previousSelected) return;

        previousSelected = selected;
        
        var scrollRect = GetScrollRect();
        if(scrollRect == null) return;
        if(!scrollRect.gameObject.activeInHierarchy) return;

        var vpTop = scrollRect.viewport.Top();
        var vpBottom = scrollRect.viewport.Bottom();

        // Prel maps an edge height against the viewport's bottom and top. The thresholds below
        // compare the result with 0.1 and 0.9.
        float PercentOfViewport(float height) => height.Prel(vpBottom, vpTop);

        var selectedTop = PercentOfViewport(selected.Top());
        var selectedBottom = PercentOfViewport(selected.Bottom());

        // Example: if the top edge maps to 0.95, the rect scrolls by
        // ViewportPercentToScroll(0.05). If the bottom edge maps to 0.04, it scrolls by
        // ViewportPercentToScroll(-0.06).
        if (selectedTop > .9f)
        {
            scrollRect.ScrollBy(scrollRect.ViewportPercentToScroll(selectedTop - .9f));
        }
        if (selectedBottom < .1f)
        {
            scrollRect.ScrollBy(scrollRect.ViewportPercentToScroll(selectedBottom - .1f));
        }
    }

    /// <summary>
    /// True when the selection is the weapon icon, any stat icon, or any child of the power icon
    /// holder.
    /// </summary>
    public bool IsViewingBuild()
    {
        var currentSelected = EventSystem.current.currentSelectedGameObject;
        
        if(Managers.UI.hUD.weaponIcon.gameObject == currentSelected) return true;
        if(Managers.UI.hUD.statIcons.Any(si => si.gameObject == currentSelected)) return true;
        if(Managers.UI.hUD.powerIconHolder.Children().Any(pi => pi.gameObject == currentSelected)) return true;

        return false;
    }
}
