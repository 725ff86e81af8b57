// Stands in for Unity's UnityEngine.U2D.SpriteAtlas: an art placeholder whose sprites are placeholders named as asked.
namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        public Sprite GetSprite(string name)
        {
            return new Sprite { name = name, texture = new Texture2D(64, 64) { name = name } };
        }
    }
}
