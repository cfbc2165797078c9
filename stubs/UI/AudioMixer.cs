// Stand-in for UnityEngine.Audio's AudioMixer and AudioMixerGroup: a mixer keeps the exposed parameter
// values set on it and reads them back; nothing is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>Host: creates a mixer asset with the given name (the Unity project holds it as an asset).</summary>
        public AudioMixer(string name)
        {
            this.name = name ?? "";
        }

        /// <summary>Keeps the value of the named parameter; returns true.</summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>Reads the named parameter back; false (and 0) if it was never set.</summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        private readonly AudioMixer mixer;

        /// <summary>Host: creates a group of the given mixer with the given name.</summary>
        public AudioMixerGroup(AudioMixer mixer, string name)
        {
            this.mixer = mixer;
            this.name = name ?? "";
        }

        public AudioMixer audioMixer => mixer;
    }
}
