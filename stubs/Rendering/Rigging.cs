// Stand-in for the Animation Rigging package (UnityEngine.Animations.Rigging): rigs, the rig builder and
// the two constraints the game configures keep their weights and data as plain values. No bones move.
using System;
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        private float m_Weight = 1f;

        /// <summary>Clamped to 0..1.</summary>
        public float weight
        {
            get => m_Weight;
            set => m_Weight = Mathf.Clamp01(value);
        }
    }

    public class RigBuilder : MonoBehaviour
    {
        /// <summary>There is no graph to build.</summary>
        public bool Build()
        {
            return true;
        }
    }

    public struct WeightedTransform
    {
        public Transform transform;
        public float weight;

        public WeightedTransform(Transform transform, float weight)
        {
            this.transform = transform;
            this.weight = weight;
        }
    }

    /// <summary>A small list of weighted transforms. Copies of the struct share their items.</summary>
    public struct WeightedTransformArray
    {
        private List<WeightedTransform> items;

        /// <summary>An array of size empty entries.</summary>
        public WeightedTransformArray(int size)
        {
            items = new List<WeightedTransform>();
            for (int i = 0; i < size; i++) items.Add(default);
        }

        public int Count => items == null ? 0 : items.Count;

        public WeightedTransform this[int index]
        {
            get
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
                return items[index];
            }
            set
            {
                if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
                items[index] = value;
            }
        }

        public void Add(WeightedTransform value)
        {
            if (items == null) items = new List<WeightedTransform>();
            items.Add(value);
        }

        public void Clear() => items?.Clear();
    }

    public struct TwoBoneIKConstraintData
    {
        public Transform target;
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        private float m_Weight = 1f;
        private TwoBoneIKConstraintData m_Data;

        /// <summary>Returned by reference, so `constraint.data.target = t` writes into the constraint.</summary>
        public ref TwoBoneIKConstraintData data => ref m_Data;

        /// <summary>Clamped to 0..1.</summary>
        public float weight
        {
            get => m_Weight;
            set => m_Weight = Mathf.Clamp01(value);
        }
    }

    public struct MultiAimConstraintData
    {
        public WeightedTransformArray sourceObjects;
    }

    public class MultiAimConstraint : MonoBehaviour
    {
        private float m_Weight = 1f;
        private MultiAimConstraintData m_Data;

        /// <summary>Returned by reference, so `constraint.data.sourceObjects = a` writes into the constraint.</summary>
        public ref MultiAimConstraintData data => ref m_Data;

        /// <summary>Clamped to 0..1.</summary>
        public float weight
        {
            get => m_Weight;
            set => m_Weight = Mathf.Clamp01(value);
        }
    }
}
