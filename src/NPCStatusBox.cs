/*
 * Places a screen-space marker above an NPC. Init shows a lock for locked NPCs, hides the marker
 * if the id is already a milestone tag, and shows an exclamation otherwise. Update projects the
 * anchor, raised 2 world units, to screen space every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Renrovio.CoolerTween;

public class NPCStatusBox : MonoBehaviour
{
    public Sprite exclamationSprite;
    public Sprite lockSprite;
    public Image icon;
    public Image bg;
    public Vector3 anchorPosition;

    public void Init(string id, bool isLocked, Vector3 pos)
    {
        anchorPosition = pos;
        if (isLocked) { SetLock(); return; }
        // The ?. chain combined with == true makes any missing link in the save count as not seen,
        // so the exclamation is shown.
        if (Managers.S?.save?.lifetimeAchievements?.milestoneTags?.Contains(id) == true) { Hide(); return; } 
        SetExclamation();
    }

    public void Update()
    {
        transform.position = Managers.CAM.camRef.WorldToScreenPoint(anchorPosition + Vector3.up * 2f);
    }

    public void Hide()
    {
        icon.gameObject.SetActive(false);
        bg.gameObject.SetActive(false);
    }

    public void SetExclamation()
    {
        icon.sprite = exclamationSprite;
        icon.gameObject.SetActive(true);
        bg.gameObject.SetActive(true);
    }

    public void SetLock()
    {
        icon.sprite = lockSprite;
        icon.gameObject.SetActive(true);
        bg.gameObject.SetActive(true);
    }
}
