// Stand-in for UnityEngine.U2D.SpriteAtlas (Unity 2D): looks up packed sprites by name.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        /// <summary>Stand-in only: the sprites packed in the atlas (the host fills it).</summary>
        public List<Sprite> packedSprites = new List<Sprite>();

        /// <summary>The packed sprite with that name, or null.</summary>
        public Sprite GetSprite(string name)
        {
            foreach (Sprite s in packedSprites)
                if (s != null && s.name == name) return s;
            return null;
        }
    }
}
