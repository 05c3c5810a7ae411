/*
 * Each frame this object copies the camera's rotation and then moves along the camera's forward by
 * ratio times the camera-to-hero distance. For example, 0.5 puts it halfway. The rotation must be
 * set first because transform.forward is read afterwards.
 */
using UnityEngine;

public class AudioListenerHandler : MonoBehaviour {
    [SerializeField]
    [Range(0, 1)]
    private float ratio;

    void Update() {
        transform.rotation = Managers.CAM.camRef.transform.rotation;

        float dist = (
            Managers.HERO.transform.position
            - Managers.CAM.camRef.transform.position
        ).magnitude;

        transform.position = Managers.CAM.camRef.transform.position
            + transform.forward * (dist * ratio);
    }
}
