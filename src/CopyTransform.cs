/*
 * Every frame, copies the chosen world position, rotation and scale of another transform onto this
 * object.
 */
using UnityEngine;

public class CopyTransform : MonoBehaviour
{
    public Transform transformToCopy;
    public bool copyPosition = true;
    public bool copyRotation = true;
    public bool copyScale = true;

    // Update is called once per frame
    public void Update()
    {
        if (copyPosition)
        {
            transform.position = transformToCopy.position;
        }

        if (copyRotation)
        {
            transform.rotation = transformToCopy.rotation;
        }

        if (copyScale)
        {
            // Each axis of the source's world scale is divided by the parent's, so the world
            // scales match. For example, a source scale of 4 under a parent scale of 2 gives a
            // local scale of 2. This needs a parent with nonzero scale.
            transform.localScale = new Vector3(transformToCopy.lossyScale.x / transform.parent.lossyScale.x,
                transformToCopy.lossyScale.y / transform.parent.lossyScale.y,
                transformToCopy.lossyScale.z / transform.parent.lossyScale.z);
        }
    }
}
