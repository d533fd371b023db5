// Stand-in for the TextMeshPro package: a UI text that keeps what is set on it.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text;
    }
}
