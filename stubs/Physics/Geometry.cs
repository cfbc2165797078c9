// Internal geometry for the physics stand-in: world-space collider shapes (rounded segments for
// spheres and capsules, oriented boxes) with ray, sweep, distance, overlap and penetration tests.
namespace UnityEngine
{
    /// <summary>A collider in world space: a rounded segment (sphere when a == b) or an oriented box.</summary>
    internal struct Shape
    {
        internal bool isBox;
        internal Vector3 a;
        internal Vector3 b;
        internal float radius;
        internal Vector3 center;
        internal Quaternion rotation;
        internal Quaternion inverseRotation;
        internal Vector3 half;

        internal static Shape Rounded(Vector3 a, Vector3 b, float radius)
        {
            return new Shape { isBox = false, a = a, b = b, radius = Mathf.Max(0f, radius), center = (a + b) * 0.5f, rotation = Quaternion.identity, inverseRotation = Quaternion.identity };
        }

        internal static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
        {
            Quaternion r = Quaternion.Normalize(rotation);
            return new Shape
            {
                isBox = true,
                center = center,
                rotation = r,
                inverseRotation = Quaternion.Inverse(r),
                half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z)),
            };
        }

        internal Shape Offset(Vector3 delta)
        {
            Shape s = this;
            s.a += delta;
            s.b += delta;
            s.center += delta;
            return s;
        }

        /// <summary>A rounded segment standing in for this shape when it moves (boxes: a capsule along the longest axis).</summary>
        internal Shape AsRounded()
        {
            if (!isBox) return this;
            // A box is replaced here by a capsule along its longest local axis, with radius equal
            // to its smallest half extent; Unity instead sweeps the box shape itself. For half
            // extents (1, 2, 3) the capsule runs from center − 2·z to center + 2·z with radius 1:
            // it reaches the box's ends along z but only 1 of the box's 2 along y. On ties the
            // earlier axis wins, so half extents (2, 2, 1) give a capsule along x.
            int longest = 0;
            if (half.y > half[longest]) longest = 1;
            if (half.z > half[longest]) longest = 2;
            float r = Mathf.Min(half.x, Mathf.Min(half.y, half.z));
            Vector3 axis = rotation * Axis(longest);
            float h = Mathf.Max(0f, half[longest] - r);
            return Rounded(center - axis * h, center + axis * h, r);
        }

        internal static Vector3 Axis(int i) => i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward;

        internal Vector3 ToLocal(Vector3 p) => inverseRotation * (p - center);
        internal Vector3 ToLocalDirection(Vector3 d) => inverseRotation * d;
        internal Vector3 ToWorld(Vector3 p) => center + rotation * p;

        internal Bounds Bounds
        {
            get
            {
                if (!isBox)
                {
                    Vector3 r = new Vector3(radius, radius, radius);
                    Vector3 lo = Vector3.Min(a, b) - r, hi = Vector3.Max(a, b) + r;
                    return new Bounds((lo + hi) * 0.5f, hi - lo);
                }
                Vector3 ax = rotation * Vector3.right, ay = rotation * Vector3.up, az = rotation * Vector3.forward;
                Vector3 e = new Vector3(
                    Mathf.Abs(ax.x) * half.x + Mathf.Abs(ay.x) * half.y + Mathf.Abs(az.x) * half.z,
                    Mathf.Abs(ax.y) * half.x + Mathf.Abs(ay.y) * half.y + Mathf.Abs(az.y) * half.z,
                    Mathf.Abs(ax.z) * half.x + Mathf.Abs(ay.z) * half.y + Mathf.Abs(az.z) * half.z);
                return new Bounds(center, e * 2f);
            }
        }

        /// <summary>The nearest point of the solid to p; p itself when p is inside.</summary>
        internal Vector3 ClosestPoint(Vector3 p)
        {
            if (isBox) return ToWorld(Geometry.ClampToBox(ToLocal(p), half));
            Vector3 q = Geometry.ClosestOnSegment(p, a, b);
            Vector3 d = p - q;
            float m = d.magnitude;
            return m <= radius ? p : q + d / m * radius;
        }
    }

    internal static class Geometry
    {
        private const float Tiny = 1E-07f;

        internal static Vector3 ClampToBox(Vector3 local, Vector3 half)
        {
            return new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1E-12f) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        /// <summary>Closest points between segments p1-q1 and p2-q2.</summary>
        internal static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1E-12f && e <= 1E-12f)
            {
                s = 0f;
                t = 0f;
            }
            else if (a <= 1E-12f)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1E-12f)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float bb = Vector3.Dot(d1, d2);
                    float denom = a * e - bb * bb;
                    s = denom > 1E-12f * a * e ? Mathf.Clamp01((bb * f - c * e) / denom) : 0f;
                    t = (bb * s + f) / e;
                    if (t < 0f)
                    {
                        t = 0f;
                        s = Mathf.Clamp01(-c / a);
                    }
                    else if (t > 1f)
                    {
                        t = 1f;
                        s = Mathf.Clamp01((bb - c) / a);
                    }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }

        /// <summary>Clips the local segment a-b against the box; true when they share a point.</summary>
        internal static bool SegmentHitsBox(Vector3 a, Vector3 b, Vector3 half, out float t0, out float t1)
        {
            t0 = 0f;
            t1 = 1f;
            Vector3 d = b - a;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < Tiny)
                {
                    if (a[i] < -half[i] || a[i] > half[i]) return false;
                    continue;
                }
                float inv = 1f / d[i];
                float ta = (-half[i] - a[i]) * inv, tb = (half[i] - a[i]) * inv;
                if (ta > tb) { float tmp = ta; ta = tb; tb = tmp; }
                if (ta > t0) t0 = ta;
                if (tb < t1) t1 = tb;
                if (t0 > t1) return false;
            }
            return true;
        }

        /// <summary>Closest points between a local segment a-b and the box (s on the segment, q on the box).</summary>
        internal static float SegmentBoxDistance(Vector3 a, Vector3 b, Vector3 half, out Vector3 s, out Vector3 q)
        {
            if (SegmentHitsBox(a, b, half, out float t0, out float t1))
            {
                s = a + (b - a) * ((t0 + t1) * 0.5f);
                q = s;
                return 0f;
            }
            // The squared distance to a convex set along a segment is convex in t: golden-section search.
            float lo = 0f, hi = 1f;
            const float g = 0.618034f;
            float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
            float f1 = BoxDist2(a + (b - a) * x1, half), f2 = BoxDist2(a + (b - a) * x2, half);
            for (int i = 0; i < 40; i++)
            {
                if (f1 < f2)
                {
                    hi = x2; x2 = x1; f2 = f1;
                    x1 = hi - g * (hi - lo);
                    f1 = BoxDist2(a + (b - a) * x1, half);
                }
                else
                {
                    lo = x1; x1 = x2; f1 = f2;
                    x2 = lo + g * (hi - lo);
                    f2 = BoxDist2(a + (b - a) * x2, half);
                }
            }
            float t = (lo + hi) * 0.5f;
            float best = BoxDist2(a + (b - a) * t, half);
            float fa = BoxDist2(a, half), fb = BoxDist2(b, half);
            if (fa < best) { best = fa; t = 0f; }
            if (fb < best) { best = fb; t = 1f; }
            s = a + (b - a) * t;
            q = ClampToBox(s, half);
            return Mathf.Sqrt(best);
        }

        private static float BoxDist2(Vector3 p, Vector3 half) => (ClampToBox(p, half) - p).sqrMagnitude;

        // ---------------- rays (direction is unit length; the origin is outside the solid) ----------------

        private static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            return true;
        }

        private static bool RayCylinderBody(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = 0f;
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba < 1E-12f) return false;
            float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float qa = baba - bard * bard;
            if (qa < 1E-10f * baba) return false;
            float qb = baba * rdoa - baoa * bard;
            float qc = baba * oaoa - baoa * baoa - r * r * baba;
            float h = qb * qb - qa * qc;
            if (h < 0f) return false;
            t = (-qb - Mathf.Sqrt(h)) / qa;
            if (t < 0f) return false;
            float y = baoa + t * bard;
            return y > 0f && y < baba;
        }

        /// <summary>First entry of the ray into the capsule a-b of radius r.</summary>
        private static bool RayRounded(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.PositiveInfinity;
            bool hit = false;
            if (RaySphere(o, d, a, r, out float ts) && ts < t) { t = ts; hit = true; }
            if ((b - a).sqrMagnitude > 1E-12f)
            {
                if (RaySphere(o, d, b, r, out ts) && ts < t) { t = ts; hit = true; }
                if (RayCylinderBody(o, d, a, b, r, out ts) && ts < t) { t = ts; hit = true; }
            }
            return hit;
        }

        /// <summary>First entry of the local ray into the axis-aligned box; the entering face normal.</summary>
        private static bool RayAabb(Vector3 o, Vector3 d, Vector3 half, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < Tiny)
                {
                    if (o[i] < -half[i] || o[i] > half[i]) { t = 0f; return false; }
                    continue;
                }
                float inv = 1f / d[i];
                float ta = (-half[i] - o[i]) * inv, tb = (half[i] - o[i]) * inv;
                float s = -1f;
                if (ta > tb) { float tmp = ta; ta = tb; tb = tmp; s = 1f; }
                if (ta > tmin) { tmin = ta; axis = i; sign = s; }
                if (tb < tmax) tmax = tb;
                if (tmin > tmax) { t = 0f; return false; }
            }
            t = Mathf.Max(0f, tmin);
            if (tmax < 0f || axis < 0) return false;
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            normal = n;
            return true;
        }

        /// <summary>
        /// Casts a sphere of radius R (0 for a ray) from o along unit d against the shape. Shapes that already
        /// contain the start are not hit. Gives the travel distance, the surface normal and the contact point.
        /// </summary>
        internal static bool Cast(in Shape s, Vector3 o, Vector3 d, float R, float maxDistance, out float t, out Vector3 normal, out Vector3 point)
        {
            t = 0f;
            normal = Vector3.zero;
            point = Vector3.zero;
            if (!s.isBox)
            {
                float rr = s.radius + R;
                if ((ClosestOnSegment(o, s.a, s.b) - o).sqrMagnitude <= rr * rr) return false;
                if (!RayRounded(o, d, s.a, s.b, rr, out t) || t > maxDistance) return false;
                Vector3 c = o + d * t;
                Vector3 q = ClosestOnSegment(c, s.a, s.b);
                normal = (c - q).normalized;
                if (normal == Vector3.zero) normal = -d;
                point = q + normal * s.radius;
                return true;
            }

            Vector3 lo = s.ToLocal(o), ld = s.ToLocalDirection(d);
            if (R <= 0f)
            {
                if (Mathf.Abs(lo.x) < s.half.x && Mathf.Abs(lo.y) < s.half.y && Mathf.Abs(lo.z) < s.half.z) return false;
                if (!RayAabb(lo, ld, s.half, out t, out Vector3 ln) || t > maxDistance) return false;
                normal = s.rotation * ln;
                point = o + d * t;
                return true;
            }

            // A sphere against a box: the ray against the box grown by R (three slabs and twelve edge capsules).
            if ((ClampToBox(lo, s.half) - lo).sqrMagnitude <= R * R) return false;
            t = float.PositiveInfinity;
            bool hit = false;
            for (int i = 0; i < 3; i++)
            {
                Vector3 grown = s.half;
                grown[i] += R;
                if (RayAabb(lo, ld, grown, out float ts, out _) && ts < t) { t = ts; hit = true; }
            }
            for (int axis = 0; axis < 3; axis++)
            {
                int u = (axis + 1) % 3, v = (axis + 2) % 3;
                for (int k = 0; k < 4; k++)
                {
                    Vector3 ea = Vector3.zero;
                    ea[u] = (k & 1) == 0 ? -s.half[u] : s.half[u];
                    ea[v] = (k & 2) == 0 ? -s.half[v] : s.half[v];
                    Vector3 eb = ea;
                    ea[axis] = -s.half[axis];
                    eb[axis] = s.half[axis];
                    if (RayRounded(lo, ld, ea, eb, R, out float ts) && ts < t) { t = ts; hit = true; }
                }
            }
            if (!hit || t > maxDistance) return false;
            Vector3 lc = lo + ld * t;
            Vector3 lq = ClampToBox(lc, s.half);
            Vector3 lnormal = (lc - lq).normalized;
            if (lnormal == Vector3.zero) lnormal = -ld;
            normal = s.rotation * lnormal;
            point = s.ToWorld(lq);
            return true;
        }

        // ---------------- overlap and penetration ----------------

        internal static bool Overlap(in Shape x, in Shape y)
        {
            if (!x.isBox && !y.isBox)
            {
                ClosestSegmentSegment(x.a, x.b, y.a, y.b, out Vector3 c1, out Vector3 c2);
                float rs = x.radius + y.radius;
                return (c1 - c2).sqrMagnitude <= rs * rs;
            }
            if (x.isBox && y.isBox) return BoxBox(x, y);
            Shape box = x.isBox ? x : y, round = x.isBox ? y : x;
            float dist = SegmentBoxDistance(box.ToLocal(round.a), box.ToLocal(round.b), box.half, out _, out _);
            return dist <= round.radius;
        }

        private static bool BoxBox(in Shape p, in Shape q)
        {
            Vector3[] A = { p.rotation * Vector3.right, p.rotation * Vector3.up, p.rotation * Vector3.forward };
            Vector3[] B = { q.rotation * Vector3.right, q.rotation * Vector3.up, q.rotation * Vector3.forward };
            float[,] R = new float[3, 3];
            float[,] AbsR = new float[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    R[i, j] = Vector3.Dot(A[i], B[j]);
                    AbsR[i, j] = Mathf.Abs(R[i, j]) + 1E-06f;
                }
            }
            Vector3 tw = q.center - p.center;
            Vector3 t = new Vector3(Vector3.Dot(tw, A[0]), Vector3.Dot(tw, A[1]), Vector3.Dot(tw, A[2]));
            Vector3 a = p.half, b = q.half;
            float ra, rb;
            for (int i = 0; i < 3; i++)
            {
                ra = a[i];
                rb = b[0] * AbsR[i, 0] + b[1] * AbsR[i, 1] + b[2] * AbsR[i, 2];
                if (Mathf.Abs(t[i]) > ra + rb) return false;
            }
            for (int j = 0; j < 3; j++)
            {
                ra = a[0] * AbsR[0, j] + a[1] * AbsR[1, j] + a[2] * AbsR[2, j];
                rb = b[j];
                if (Mathf.Abs(t[0] * R[0, j] + t[1] * R[1, j] + t[2] * R[2, j]) > ra + rb) return false;
            }
            for (int i = 0; i < 3; i++)
            {
                int i1 = (i + 1) % 3, i2 = (i + 2) % 3;
                for (int j = 0; j < 3; j++)
                {
                    int j1 = (j + 1) % 3, j2 = (j + 2) % 3;
                    ra = a[i1] * AbsR[i2, j] + a[i2] * AbsR[i1, j];
                    rb = b[j1] * AbsR[i, j2] + b[j2] * AbsR[i, j1];
                    if (Mathf.Abs(t[i2] * R[i1, j] - t[i1] * R[i2, j]) > ra + rb) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// How far the rounded mover sinks into the other shape: the direction that pushes it out (from the other
        /// shape toward the mover) and the depth. False when they do not touch.
        /// </summary>
        internal static bool Penetration(in Shape mover, in Shape other, out Vector3 normal, out float depth)
        {
            normal = Vector3.zero;
            depth = 0f;
            if (!other.isBox)
            {
                ClosestSegmentSegment(mover.a, mover.b, other.a, other.b, out Vector3 c1, out Vector3 c2);
                Vector3 d = c1 - c2;
                float dist = d.magnitude, rs = mover.radius + other.radius;
                if (dist >= rs) return false;
                if (dist > 1E-06f) normal = d / dist;
                else
                {
                    Vector3 away = mover.center - other.center;
                    away.y = 0f;
                    normal = away.sqrMagnitude > 1E-10f ? away.normalized : Vector3.up;
                }
                depth = rs - dist;
                return true;
            }

            Vector3 la = other.ToLocal(mover.a), lb = other.ToLocal(mover.b);
            float distance = SegmentBoxDistance(la, lb, other.half, out Vector3 s, out Vector3 q);
            if (distance >= mover.radius) return false;
            if (distance > 1E-06f)
            {
                normal = other.rotation * ((s - q) / distance);
                depth = mover.radius - distance;
                return true;
            }
            // The core segment is inside the box: push out along the box axis that needs the least travel.
            float best = float.PositiveInfinity;
            Vector3 bestNormal = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float pmin = Mathf.Min(la[i], lb[i]), pmax = Mathf.Max(la[i], lb[i]);
                float up = other.half[i] + mover.radius - pmin;
                float down = pmax + other.half[i] + mover.radius;
                if (up < best) { best = up; bestNormal = Shape.Axis(i); }
                if (down < best) { best = down; bestNormal = -Shape.Axis(i); }
            }
            normal = other.rotation * bestNormal;
            depth = best;
            return true;
        }

        internal static bool BoundsOverlap(Bounds x, Bounds y)
        {
            Vector3 xmin = x.min, xmax = x.max, ymin = y.min, ymax = y.max;
            return xmin.x <= ymax.x && xmax.x >= ymin.x && xmin.y <= ymax.y && xmax.y >= ymin.y && xmin.z <= ymax.z && xmax.z >= ymin.z;
        }

        /// <summary>Whether the ray (unit direction) passes through the box within maxDistance (for culling).</summary>
        internal static bool RayTouchesBounds(Vector3 o, Vector3 d, float maxDistance, Bounds bounds)
        {
            Vector3 lo = o - bounds.center;
            if (!RayAabb(lo, d, bounds.extents, out float t, out _))
            {
                Vector3 e = bounds.extents;
                return Mathf.Abs(lo.x) <= e.x && Mathf.Abs(lo.y) <= e.y && Mathf.Abs(lo.z) <= e.z;
            }
            return t <= maxDistance;
        }
    }
}
