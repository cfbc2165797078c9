// Stand-in for UnityEngine.Renderer, MeshRenderer, LineRenderer and UnityEngine.Rendering.ShadowCastingMode:
// renderers keep their materials, property block and settings; `material`/`materials` hand out this
// renderer's own copies of the shared materials, made on first access. LineRenderer keeps its points,
// widths and colors. Nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool isEnabled = true;
        private Material[] shared = Array.Empty<Material>();

        // Which slots of `shared` already hold this renderer's own instance.
        [NonSerialized] private bool[] owned = Array.Empty<bool>();
        [NonSerialized] private MaterialPropertyBlock block;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public bool enabled
        {
            get => isEnabled;
            set => isEnabled = value;
        }

        /// <summary>The first slot's material, as the renderer's own instance (copied from the shared one on first access).</summary>
        public Material material
        {
            get
            {
                if (shared.Length == 0 || shared[0] is null) return null;
                Own(0);
                return shared[0];
            }
            set => sharedMaterial = value;
        }

        /// <summary>Every slot as the renderer's own instance; the array is a copy.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < shared.Length; i++) Own(i);
                return (Material[])shared.Clone();
            }
            set => sharedMaterials = value;
        }

        public Material sharedMaterial
        {
            get => shared.Length == 0 ? null : shared[0];
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                    owned = new bool[1];
                }
                SyncOwned();
                shared[0] = value;
                owned[0] = false;
            }
        }

        /// <summary>The array is a copy, in both directions.</summary>
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set
            {
                shared = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
                owned = new bool[shared.Length];
            }
        }

        /// <summary>Stores a copy of the block's values; null removes the block.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties?.Copy();
        }

        /// <summary>Fills dest with the stored block's values (empty when there is none).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(block);
        }


        private void SyncOwned()
        {
            if (owned == null || owned.Length != shared.Length) Array.Resize(ref owned, shared.Length);
        }

        private void Own(int slot)
        {
            SyncOwned();
            Material source = shared[slot];
            if (owned[slot] || source is null) return;
            shared[slot] = new Material(source) { name = source.name + " (Instance)" };
            owned[slot] = true;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = { Vector3.zero, new Vector3(0f, 0f, 1f) };
        private AnimationCurve width = new AnimationCurve(new Keyframe(0f, 1f));
        private Gradient gradient = new Gradient();

        public bool useWorldSpace { get; set; } = true;

        public bool loop { get; set; }

        public int numCornerVertices { get; set; }

        public int numCapVertices { get; set; }

        /// <summary>Growing adds points at the origin; shrinking drops the last ones.</summary>
        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Mathf.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Length)
            {
                Debug.LogError("LineRenderer.GetPosition index out of bounds!");
                return Vector3.zero;
            }
            return points[index];
        }

        /// <summary>Copies as many points as both the array and positionCount allow.</summary>
        public void SetPositions(Vector3[] positions)
        {
            if (positions == null) return;
            Array.Copy(positions, points, Mathf.Min(positions.Length, points.Length));
        }

        /// <summary>Width along the line (0 = start, 1 = end); the getter returns a copy.</summary>
        public AnimationCurve widthCurve
        {
            get => new AnimationCurve(width.keys);
            set => width = value == null ? new AnimationCurve(new Keyframe(0f, 1f)) : new AnimationCurve(value.keys);
        }

        /// <summary>The width curve at the start; setting it makes the curve a straight line to endWidth.</summary>
        public float startWidth
        {
            get => width.Evaluate(0f);
            set => width = AnimationCurve.Linear(0f, value, 1f, endWidth);
        }

        /// <summary>The width curve at the end; setting it makes the curve a straight line from startWidth.</summary>
        public float endWidth
        {
            get => width.Evaluate(1f);
            set => width = AnimationCurve.Linear(0f, startWidth, 1f, value);
        }

        /// <summary>Color along the line; the getter returns a copy.</summary>
        public Gradient colorGradient
        {
            get => gradient.Copy();
            set => gradient = value == null ? new Gradient() : value.Copy();
        }

        /// <summary>The gradient at the start; setting it makes the gradient a two-key blend to endColor.</summary>
        public Color startColor
        {
            get => gradient.Evaluate(0f);
            set => gradient = TwoKeys(value, endColor);
        }

        /// <summary>The gradient at the end; setting it makes the gradient a two-key blend from startColor.</summary>
        public Color endColor
        {
            get => gradient.Evaluate(1f);
            set => gradient = TwoKeys(startColor, value);
        }

        private static Gradient TwoKeys(Color start, Color end)
        {
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(start, 0f), new GradientColorKey(end, 1f) },
                new[] { new GradientAlphaKey(start.a, 0f), new GradientAlphaKey(end.a, 1f) });
            return g;
        }
    }
}
