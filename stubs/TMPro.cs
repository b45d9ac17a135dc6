// Stand-in for TextMeshPro (TMPro): a text component that keeps its font and colour; nothing is
// drawn.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public class TextMeshProUGUI : Behaviour
    {
        public TMP_FontAsset font;
        public Color color = Color.white;
        public string text = "";
    }
}
