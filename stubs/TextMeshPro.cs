// Stand-in for the TextMeshPro package's 3D text component: holds the text that it shows.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : Component
    {
        public string text;
    }
}
