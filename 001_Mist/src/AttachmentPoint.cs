/*
 * One named attachment point for a sprite: the marker color to look for in the source, an extra
 * offset, and whether a matching child doodad is moved to it. Serialize reads or writes these with
 * defaults.
 */
using Microsoft.Xna.Framework;

namespace Mist {
    public class AttachmentPoint : ISerialized {

        [Property]
        public Color SearchForColor;

        [Property]
        public string Name;

        [Property]
        public bool AffectChildDoodad;

        [Property]
        public Vector2 Offset;

        public void Serialize(SerialStream serializer) {
            serializer.Member(nameof(SearchForColor), ref SearchForColor, Color.White);
            serializer.Member(nameof(Name), ref Name, string.Empty);
            serializer.Member(nameof(AffectChildDoodad), ref AffectChildDoodad, true);
            serializer.Member(nameof(Offset), ref Offset, Vector2.Zero);
        }
    }
}
