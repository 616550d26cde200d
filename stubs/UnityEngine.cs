// Stand-in for the Unity engine, which can't be had here: only the members the HUD code calls.

namespace UnityEngine {
    /// <summary>
    /// Base of Unity's objects; an object reference converts to false when it is null.
    /// </summary>
    public class Object {
        public static implicit operator bool(Object obj) {
            return !ReferenceEquals(obj, null);
        }
    }

    public struct Color {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}

namespace UnityEngine.UI {
    /// <summary>
    /// A UI element drawn in its colour; it starts opaque white, as in Unity.
    /// </summary>
    public class Graphic : Object {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class Image : Graphic {
    }
}
