// Stand-in for UnityEngine's AudioClip, AudioSource, AudioListener and AudioRolloffMode: a clip is a
// length, a source keeps its settings and reports each clip it starts. No sound is made.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear
    }

    public sealed class AudioClip : Object
    {
        private float clipLength;

        private AudioClip()
        {
        }

        /// <summary>The clip's length in seconds: lengthSamples / frequency.</summary>
        public float length => clipLength;

        /// <summary>Host: makes a blank clip (as Unity's factory does) that lasts lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0", nameof(lengthSamples));
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0", nameof(channels));
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0", nameof(frequency));
            return new AudioClip { name = name ?? "", clipLength = (float)lengthSamples / frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip sourceClip;
        private float sourceVolume = 1f;
        private float sourcePitch = 1f;
        private float sourceSpatialBlend;
        private float sourceMinDistance = 1f;
        private float sourceMaxDistance = 500f;
        private AudioRolloffMode sourceRolloff = AudioRolloffMode.Logarithmic;
        private bool sourcePlayOnAwake = true;
        private bool sourceLoop;
        private Audio.AudioMixerGroup sourceOutput;

        /// <summary>Host: raised whenever a source starts a clip, so the host can report the game's sounds.</summary>
        public static event Action<AudioSource, AudioClip> Played;

        public AudioClip clip
        {
            get => sourceClip;
            set => sourceClip = value;
        }

        /// <summary>Clamped to [0, 1].</summary>
        public float volume
        {
            get => sourceVolume;
            set => sourceVolume = Mathf.Clamp01(value);
        }

        /// <summary>Clamped to [-3, 3].</summary>
        public float pitch
        {
            get => sourcePitch;
            set => sourcePitch = Mathf.Clamp(value, -3f, 3f);
        }

        /// <summary>0 is 2D, 1 is 3D; clamped to [0, 1].</summary>
        public float spatialBlend
        {
            get => sourceSpatialBlend;
            set => sourceSpatialBlend = Mathf.Clamp01(value);
        }

        public float minDistance
        {
            get => sourceMinDistance;
            set => sourceMinDistance = Mathf.Max(0f, value);
        }

        public float maxDistance
        {
            get => sourceMaxDistance;
            set => sourceMaxDistance = Mathf.Max(0f, value);
        }

        public AudioRolloffMode rolloffMode
        {
            get => sourceRolloff;
            set => sourceRolloff = value;
        }

        /// <summary>Plays the clip whenever the source becomes enabled on an active object.</summary>
        public bool playOnAwake
        {
            get => sourcePlayOnAwake;
            set => sourcePlayOnAwake = value;
        }

        /// <summary>A looping source plays until Stop.</summary>
        public bool loop
        {
            get => sourceLoop;
            set => sourceLoop = value;
        }

        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get => sourceOutput;
            set => sourceOutput = value;
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (!IsAlive(sourceClip)) return;
            Played?.Invoke(this, sourceClip);
        }

        private void OnEnable()
        {
            if (sourcePlayOnAwake && IsAlive(sourceClip)) Play();
        }
    }

    public sealed class AudioListener : Behaviour
    {
    }
}
