// A plain stand-in for Unity's engine, written for this project: Quaternion.
// Only the members the game's scripts and the rest of the stand-in use. Left out: Slerp/Lerp,
// LookRotation, FromToRotation, RotateTowards, Angle, Dot, normalized, the eulerAngles setter,
// ==/!= and ToString.
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        // Angles in degrees. Unity's order: about z first, then x, then y (q = qy * qx * qz).
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360.0;
            double hy = y * Math.PI / 360.0;
            double hz = z * Math.PI / 360.0;
            Quaternion qx = new Quaternion((float)Math.Sin(hx), 0f, 0f, (float)Math.Cos(hx));
            Quaternion qy = new Quaternion(0f, (float)Math.Sin(hy), 0f, (float)Math.Cos(hy));
            Quaternion qz = new Quaternion(0f, 0f, (float)Math.Sin(hz), (float)Math.Cos(hz));
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        // A rotation of `angle` degrees about `axis`; a zero axis gives identity.
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n == Vector3.zero)
            {
                return identity;
            }
            double half = angle * Math.PI / 360.0;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float lengthSquared = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (lengthSquared == 0f)
            {
                return identity;
            }
            return new Quaternion(-q.x / lengthSquared, -q.y / lengthSquared, -q.z / lengthSquared, q.w / lengthSquared);
        }

        // Degrees, each in [0, 360), such that Euler(eulerAngles) is this rotation.
        public Vector3 eulerAngles
        {
            get
            {
                // Normalized in double so that the matrix below is a true rotation.
                double length = Math.Sqrt((double)x * x + (double)y * y + (double)z * z + (double)w * w);
                if (length == 0.0)
                {
                    return Vector3.zero;
                }
                double qx = x / length, qy = y / length, qz = z / length, qw = w / length;
                // The rotation matrix entries needed for R = Ry * Rx * Rz:
                // R12 = -sin(ax); R02 / R22 give ay and R10 / R11 give az, all scaled by cos(ax).
                double r02 = 2.0 * (qx * qz + qw * qy);
                double r10 = 2.0 * (qx * qy + qw * qz);
                double r11 = 1.0 - 2.0 * (qx * qx + qz * qz);
                double r12 = 2.0 * (qy * qz - qw * qx);
                double r22 = 1.0 - 2.0 * (qx * qx + qy * qy);
                double cosX = Math.Sqrt(r02 * r02 + r22 * r22);
                double ax = Math.Atan2(-r12, cosX);
                double ay, az;
                if (cosX > 1e-9)
                {
                    ay = Math.Atan2(r02, r22);
                    az = Math.Atan2(r10, r11);
                }
                else
                {
                    // Gimbal lock (x is +-90 degrees): only y -+ z is defined; put it all in y.
                    double r00 = 1.0 - 2.0 * (qy * qy + qz * qz);
                    double r20 = 2.0 * (qx * qz - qw * qy);
                    ay = Math.Atan2(-r20, r00);
                    az = 0.0;
                }
                return new Vector3(WrapDegrees(ax), WrapDegrees(ay), WrapDegrees(az));
            }
        }

        static float WrapDegrees(double radians)
        {
            double degrees = radians * 180.0 / Math.PI;
            degrees %= 360.0;
            if (degrees < 0.0)
            {
                degrees += 360.0;
            }
            float result = (float)degrees;
            // Rounding to float can land exactly on 360; -0 is shown as 0.
            return result >= 360f || result == 0f ? 0f : result;
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        // Rotates the point: v + w*t + u x t with u = (x, y, z) and t = 2 * (u x v).
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Vector3 u = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = Vector3.Cross(u, point) * 2f;
            return point + t * rotation.w + Vector3.Cross(u, t);
        }
    }
}
