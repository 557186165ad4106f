// A plain stand-in for Unity's engine, written for this project: Rect, Bounds, Ray and Plane.
// Only the members the game's scripts and the rest of the stand-in use. Left out: Rect's min/max/
// center/Contains/Overlaps, Bounds' Contains/Intersects/Expand/setters of extents, min and max,
// ==, ToString; Ray's ToString; Plane's normal/distance and the other queries.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        public float x { get; }
        public float y { get; }
        public float width { get; }
        public float height { get; }

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public bool Equals(Rect other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);
        }

        public override bool Equals(object other) => other is Rect r && Equals(r);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }

    // An axis-aligned box. `new Bounds()` has zero centre and size.
    public struct Bounds
    {
        Vector3 storedCenter;
        Vector3 storedExtents;

        public Bounds(Vector3 center, Vector3 size)
        {
            storedCenter = center;
            storedExtents = size * 0.5f;
        }

        internal static Bounds FromMinMax(Vector3 min, Vector3 max)
        {
            return new Bounds((min + max) * 0.5f, max - min);
        }

        public Vector3 center => storedCenter;

        public Vector3 size => storedExtents * 2f;

        public Vector3 extents => storedExtents;
        public Vector3 min => storedCenter - storedExtents;
        public Vector3 max => storedCenter + storedExtents;

        // Grows the box to hold the point.
        public void Encapsulate(Vector3 point)
        {
            Vector3 lo = min;
            Vector3 hi = max;
            this = FromMinMax(
                new Vector3(Math.Min(lo.x, point.x), Math.Min(lo.y, point.y), Math.Min(lo.z, point.z)),
                new Vector3(Math.Max(hi.x, point.x), Math.Max(hi.y, point.y), Math.Max(hi.z, point.z)));
        }

        // Grows the box to hold the other box.
        public void Encapsulate(Bounds bounds)
        {
            Encapsulate(bounds.min);
            Encapsulate(bounds.max);
        }
    }

    public struct Ray
    {
        Vector3 storedDirection;

        // The direction is stored normalized.
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            storedDirection = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction => storedDirection;

        public Vector3 GetPoint(float distance) => origin + storedDirection * distance;
    }

    public struct Plane
    {
        Vector3 normal;
        float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }

        // True when the ray meets the plane in front of its origin; `enter` is the distance along the
        // ray (negative when the plane lies behind, 0 when the ray runs parallel to it).
        public bool Raycast(Ray ray, out float enter)
        {
            float along = Vector3.Dot(ray.direction, normal);
            float towards = -Vector3.Dot(ray.origin, normal) - distance;
            if (Math.Abs(along) < 1e-6f)
            {
                enter = 0f;
                return false;
            }
            enter = towards / along;
            return enter > 0f;
        }
    }
}
