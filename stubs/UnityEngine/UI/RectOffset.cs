// Stand-in for UnityEngine.RectOffset (Unity engine core, used by UI layout): padding edges.
using System;

namespace UnityEngine
{
    [Serializable]
    public class RectOffset
    {
        public int top, bottom;
    }
}
