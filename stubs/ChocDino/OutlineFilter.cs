// Stand-in for ChocDino.UIFX.OutlineFilter (UI outline effect): holds its colour; nothing is drawn.
using UnityEngine;

namespace ChocDino.UIFX
{
    public class OutlineFilter : MonoBehaviour
    {
        public Color Color { get; set; } = Color.black;
    }
}
