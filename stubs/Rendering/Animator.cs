// Stand-in for UnityEngine.Animator, AnimatorStateInfo and AnimationClip: the Animator keeps its
// parameters, layer weights and each layer's current state as plain values. There is no state machine
// and no playback: a trigger stays set until ResetTrigger, and Play only records the state name. As in
// Unity, parameters set while the Animator's object is inactive are ignored with a warning.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Host: the controller's layer names in order (layer 0 first); GetLayerIndex searches it.</summary>
        public List<string> LayerNames = new List<string>();

        public bool applyRootMotion;

        public float speed = 1f;

        [NonSerialized] private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, float> floatVelocities = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        [NonSerialized] private readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, string> layerStates = new Dictionary<int, string>();

        /// <summary>A stable hash of the name (CRC-32 of its UTF-8 bytes), the same in every process.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        // ---------------- parameters ----------------

        private bool IsPlaying()
        {
            if (gameObject.activeInHierarchy) return true;
            Debug.LogWarning("Animator is not playing an AnimatorController");
            return false;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);

        public void SetFloat(int id, float value)
        {
            if (!IsPlaying()) return;
            floats[id] = value;
            floatVelocities.Remove(id);
        }

        /// <summary>Moves the stored value toward value, smoothed over dampTime seconds.</summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(StringToHash(name), value, dampTime, deltaTime);

        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            if (dampTime <= 0f)
            {
                SetFloat(id, value);
                return;
            }
            if (deltaTime <= 0f || !IsPlaying()) return;
            floats.TryGetValue(id, out float current);
            floatVelocities.TryGetValue(id, out float velocity);
            floats[id] = Mathf.SmoothDamp(current, value, ref velocity, dampTime, Mathf.Infinity, deltaTime);
            floatVelocities[id] = velocity;
        }

        /// <summary>Host: reads a float parameter back (0 when never set).</summary>
        public float GetFloat(string name) => GetFloat(StringToHash(name));

        /// <summary>Host: reads a float parameter back (0 when never set).</summary>
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public void SetBool(int id, bool value)
        {
            if (IsPlaying()) bools[id] = value;
        }

        /// <summary>Bools and triggers share one store, so this also reports whether a trigger is set.</summary>
        public bool GetBool(string name) => GetBool(StringToHash(name));

        public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));

        public void SetTrigger(int id) => SetBool(id, true);

        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));

        public void ResetTrigger(int id) => SetBool(id, false);

        // ---------------- layers ----------------

        public int GetLayerIndex(string layerName) => LayerNames == null ? -1 : LayerNames.IndexOf(layerName);

        /// <summary>Layer 0 weighs 1, other layers 0 until set.</summary>
        public float GetLayerWeight(int layerIndex)
        {
            if (layerWeights.TryGetValue(layerIndex, out float w)) return w;
            return layerIndex == 0 ? 1f : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex < 0)
            {
                Debug.LogError("Invalid Layer Index '" + layerIndex + "'");
                return;
            }
            layerWeights[layerIndex] = weight;
        }

        // ---------------- states ----------------

        /// <summary>Makes stateName the layer's current state (layer -1 means layer 0). Nothing plays.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            layerStates[layer < 0 ? 0 : layer] = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            layerStates.TryGetValue(layerIndex, out string state);
            string layerName = LayerNames != null && layerIndex >= 0 && layerIndex < LayerNames.Count ? LayerNames[layerIndex] : null;
            return new AnimatorStateInfo(state, layerName);
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly string stateName;
        private readonly string layerName;

        internal AnimatorStateInfo(string stateName, string layerName)
        {
            this.stateName = stateName;
            this.layerName = layerName;
        }

        /// <summary>True for the state's name, or for "Layer.State" when the layer has a name.</summary>
        public bool IsName(string name)
        {
            if (stateName == null || name == null) return false;
            return name == stateName || (layerName != null && name == layerName + "." + stateName);
        }
    }

    public class AnimationClip : Object
    {
    }
}
