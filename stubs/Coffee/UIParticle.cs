// Stand-in for Coffee.UIExtensions.UIParticle (UI particle renderer): nothing is emitted; Play does nothing.
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public class UIParticle : MaskableGraphic
    {
        public void Play()
        {
        }
    }
}
