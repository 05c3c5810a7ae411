// Stand-in for Febucci Text Animator's Febucci.UI.TypewriterByWord: no letter-by-letter typing. The text is shown at
// once (when ShowText is called, or when the object is enabled, as the package's automatic start does) and
// onTextShowed is raised; StartDisappearingText raises onTextDisappeared.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
    public class TypewriterByWord : MonoBehaviour
    {
        public float disappearanceDelay = 0.3f;
        public UnityEvent onTextShowed = new UnityEvent();
        public UnityEvent onTextDisappeared = new UnityEvent();

        void OnEnable()
        {
            TMP_Text tmp = GetComponent<TMP_Text>();
            ShowText(tmp != null ? tmp.text : "");
        }

        public void ShowText(string text)
        {
            TMP_Text tmp = GetComponent<TMP_Text>();
            if (tmp != null) tmp.text = text;
            onTextShowed.Invoke();
        }

        public void SkipTypewriter() => onTextShowed.Invoke();

        public void StartDisappearingText() => onTextDisappeared.Invoke();
    }
}
