// A plain stand-in for the Unity engine's 2D rendering parts, so that the game's scripts run outside it.
// There is no renderer here: these keep what the scripts set, for the host and the tests to read.
namespace UnityEngine
{
    public class Texture2D : Object
    {
        readonly Color[] pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int _width, int _height)
        {
            width = _width;
            height = _height;
            pixels = new Color[_width * _height];
        }

        public void SetPixel(int _x, int _y, Color _color)
        {
            pixels[Index(_x, _y)] = _color;
        }

        public Color GetPixel(int _x, int _y)
        {
            return pixels[Index(_x, _y)];
        }

        // Uploads the pixels to the graphics card in the engine; there is none here.
        public void Apply()
        {
        }

        // Out-of-range coordinates wrap, as the engine's default repeat mode does.
        int Index(int _x, int _y)
        {
            return ((_y % height + height) % height) * width + (_x % width + width) % width;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D _texture, Rect _rect, Vector2 _pivot, float _pixelsPerUnit)
        {
            return new Sprite { texture = _texture, rect = _rect };
        }
    }

    public enum SpriteMaskInteraction
    {
        None,
        VisibleInsideMask,
        VisibleOutsideMask
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class SpriteMask : Component
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Component
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, value);
        }

        public void SetPosition(int _index, Vector3 _position)
        {
            positions[_index] = _position;
        }

        public Vector3 GetPosition(int _index)
        {
            return positions[_index];
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }
}
