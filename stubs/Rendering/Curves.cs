// Stand-in for UnityEngine.AnimationCurve, Keyframe, Gradient, GradientColorKey and GradientAlphaKey:
// keys kept as set, Evaluate interpolates them (Hermite for curves, linear for gradients) and clamps
// outside the first and last key.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Keeps curve and gradient keys sorted by time and evaluates them: Hermite blending between
    /// curve keys, linear blending between gradient keys, clamped at both ends.
    /// </summary>
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
            inTangent = 0f;
            outTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        private Keyframe[] keyframes;

        public AnimationCurve(params Keyframe[] keys)
        {
            keyframes = (keys ?? Array.Empty<Keyframe>()).OrderBy(k => k.time).ToArray();
        }

        public Keyframe[] keys => (Keyframe[])keyframes.Clone();

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// <summary>
        /// This stub has no preWrapMode or postWrapMode and always clamps outside the keys,
        /// matching Unity's default, but Unity can also loop or ping-pong there; weighted tangents
        /// are not modelled either.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keyframes.Length == 0) return 0f;
            if (time <= keyframes[0].time) return keyframes[0].value;
            Keyframe last = keyframes[keyframes.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < keyframes.Length - 1; i++)
            {
                Keyframe a = keyframes[i];
                Keyframe b = keyframes[i + 1];
                if (time > b.time) continue;
                float span = b.time - a.time;
                if (span <= 0f) return b.value;
                float t = (time - a.time) / span;
                float t2 = t * t;
                float t3 = t2 * t;
                float h00 = 2f * t3 - 3f * t2 + 1f;
                float h10 = t3 - 2f * t2 + t;
                float h01 = -2f * t3 + 3f * t2;
                float h11 = t3 - t2;
                return h00 * a.value + h10 * span * a.outTangent + h01 * b.value + h11 * span * b.inTangent;
            }
            return last.value;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        // A new gradient is opaque white, with keys at both ends.
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set => colors = (value ?? Array.Empty<GradientColorKey>()).OrderBy(k => k.time).ToArray();
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set => alphas = (value ?? Array.Empty<GradientAlphaKey>()).OrderBy(k => k.time).ToArray();
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// Blending is always linear here, whereas Unity's Gradient also has a Fixed mode that
        /// steps from key to key.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color rgb = Color.white;
            if (colors.Length > 0)
            {
                rgb = Sample(colors.Length, i => colors[i].time, time, (i, j, t) => Color.Lerp(colors[i].color, colors[j].color, t));
            }
            float a = 1f;
            if (alphas.Length > 0)
            {
                a = Sample(alphas.Length, i => alphas[i].time, time, (i, j, t) => Mathf.Lerp(alphas[i].alpha, alphas[j].alpha, t));
            }
            return new Color(rgb.r, rgb.g, rgb.b, a);
        }

        internal Gradient Copy()
        {
            Gradient g = new Gradient();
            g.colors = (GradientColorKey[])colors.Clone();
            g.alphas = (GradientAlphaKey[])alphas.Clone();
            return g;
        }

        private static T Sample<T>(int count, Func<int, float> timeOf, float time, Func<int, int, float, T> blend)
        {
            if (time <= timeOf(0)) return blend(0, 0, 0f);
            if (time >= timeOf(count - 1)) return blend(count - 1, count - 1, 0f);
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = timeOf(i);
                float t1 = timeOf(i + 1);
                if (time > t1) continue;
                float span = t1 - t0;
                return blend(i, i + 1, span <= 0f ? 1f : (time - t0) / span);
            }
            return blend(count - 1, count - 1, 0f);
        }
    }
}
