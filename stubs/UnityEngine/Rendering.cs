// A plain stand-in for Unity's engine, written for this project: renderers, cameras and UI text hold
// what the scripts set and read, and draw nothing (there is no renderer here). The missing art is a
// blank rectangle: a SpriteRenderer's placeholder `size`, centred on its object, gives its bounds.
// It leaves out materials, sprites, shaders, canvases and layout.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get { return SortingLayer.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayer.NameToID(value); }
        }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;

        /// The size of the blank placeholder sprite.
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Bounds result = new Bounds(transform.TransformPoint(new Vector3(-size.x * 0.5f, -size.y * 0.5f)), Vector3.zero);
                result.Encapsulate(transform.TransformPoint(new Vector3(size.x * 0.5f, -size.y * 0.5f)));
                result.Encapsulate(transform.TransformPoint(new Vector3(-size.x * 0.5f, size.y * 0.5f)));
                result.Encapsulate(transform.TransformPoint(new Vector3(size.x * 0.5f, size.y * 0.5f)));
                return result;
            }
        }
    }

    public class SpriteMask : Renderer
    {
        public int backSortingLayerID { get; set; }
        public int frontSortingLayerID { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        Gradient gradient = new Gradient();

        // The stand-in draws no trail, so it keeps neither.
        public float time { set { } }
        public bool emitting { set { } }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public Gradient colorGradient
        {
            get { return gradient; }
            set { gradient = value ?? new Gradient(); }
        }

        /// Removes the trail's points; the stand-in keeps none.
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class Camera : Behaviour
    {
        const float screenWidth = 1920f;
        const float screenHeight = 1080f;

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        // The stand-in renders nothing, so it keeps no mask.
        public int cullingMask { set { } }
        public Color backgroundColor { get; set; } = Color.black;
        public float fieldOfView { get; set; } = 60f;

        /// A ray from the camera through a screen point in pixels, for a perspective camera looking along its forward axis.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float viewX = (position.x - rect.x * screenWidth) / (rect.width * screenWidth);
            float viewY = (position.y - rect.y * screenHeight) / (rect.height * screenHeight);
            float aspect = rect.width * screenWidth / (rect.height * screenHeight);
            float halfHeight = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 direction = new Vector3((viewX * 2f - 1f) * halfHeight * aspect, (viewY * 2f - 1f) * halfHeight, 1f);
            return new Ray(transform.position, transform.rotation * direction);
        }
    }
}

namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingLayerID { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }
}
