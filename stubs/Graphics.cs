// Stand-in for the Unity engine: textures, sprites, 2D renderers and colliders, camera, input,
// audio and the canvas. Nothing is drawn; each keeps the state a renderer would draw from.
using UnityEngine.UI;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    public class Texture2D : Object
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapMode { get; set; }

        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);

        // Unity uploads the pixels to the GPU here; there is none, so the pixels are already current.
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;

        // Centred on the object, 100 sprite pixels to a unit, scaled with the object.
        public Bounds bounds
        {
            get
            {
                Vector3 size = sprite == null ? Vector3.zero : new Vector3(sprite.rect.width / 100f, sprite.rect.height / 100f, 0);
                return new Bounds(transform.position, Vector3.Scale(size, transform.lossyScale));
            }
        }

        internal override string Describe() => Host.Shown(sprite, color);
    }

    public class SpriteMask : Behaviour
    {
        public Sprite sprite;

        // The share of the sprite's texture that the mask uncovers: its pixels with alpha above zero.
        internal override string Describe()
        {
            if (sprite == null) return null;
            Texture2D texture = sprite.texture;
            int uncovered = 0;
            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    if (texture.GetPixel(x, y).a > 0) uncovered++;
                }
            }
            return $"revealed={Host.Format(100.0 * uncovered / (texture.width * texture.height))}%";
        }
    }

    public class Collider2D : Behaviour
    {
    }

    /// <summary>
    /// An orthographic camera of size 5 over a screen of Host.ScreenWidth by Host.ScreenHeight pixels.
    /// </summary>
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            float halfHeight = 5f;
            float halfWidth = halfHeight * Host.ScreenWidth / Host.ScreenHeight;
            return new Vector3(
                eye.x + (position.x / Host.ScreenWidth * 2 - 1) * halfWidth,
                eye.y + (position.y / Host.ScreenHeight * 2 - 1) * halfHeight,
                eye.z + position.z);
        }
    }

    public static class Input
    {
        // Screen pixels; the host moves it.
        public static Vector3 mousePosition { get; set; }
    }

    /// <summary>
    /// Sound is a device: it only records whether it plays.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;

        internal override string Describe() => isPlaying ? "playing" : null;
    }

    public class Font : Object
    {
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    /// <summary>
    /// A root canvas covers the screen in screen pixels, its middle at the screen's middle, as an
    /// overlay; other render modes are not laid out.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;

        private void Awake()
        {
            if (transform.parent != null) return;
            RectTransform rect = (RectTransform)transform;
            rect.sizeDelta = new Vector2(Host.ScreenWidth, Host.ScreenHeight);
            rect.localPosition = new Vector3(Host.ScreenWidth / 2, Host.ScreenHeight / 2, 0);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;

        internal override string Describe() => $"group alpha={Host.Format(alpha)}";
    }

    public static class RectTransformUtility
    {
        // UI is in screen pixels, as an overlay canvas takes them with no camera. A camera's ray
        // meets the rect's plane at the world point under the screen point.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint));
            return true;
        }
    }
}
