/*
 * Each frame keeps this image at the line's first point on screen, shown only while the line
 * renders, at the enemy-info canvas alpha.
 */
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.UI;

public class BlockedShootlineUI : MonoBehaviour {

    public LineRenderer line;
    public Image image;

    private void Update() {
        transform.position = Managers.CAM.camRef.WorldToScreenPoint(line.GetPosition(0));
        image.enabled = line.enabled;
        image.SetAlpha(Managers.UI.enemyInfoCanvasGroup.alpha);
    }

}
