// Stand-in for the game engine (not the engine itself): audio kept as data, no sound is made.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public bool isLoaded { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = lengthSamples / (float)frequency };
        }

        public bool LoadAudioData() { isLoaded = true; return true; }
        public bool UnloadAudioData() { isLoaded = false; return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Playback never advances here, so isPlaying stays true until Pause or Stop even for a
        /// clip that does not loop; in the engine it turns false when such a clip ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    // A mixer with named groups and named float parameters.
    public class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();
        private readonly Dictionary<string, float> m_parameters = new Dictionary<string, float>();

        public AudioMixer(string name, string[] groupNames, string[] parameterNames)
        {
            this.name = name;
            m_groups.AddRange(groupNames.Select(g => new AudioMixerGroup { name = g }));
            foreach (string p in parameterNames) m_parameters[p] = 0f;
        }

        public bool SetFloat(string name, float value)
        {
            if (!m_parameters.ContainsKey(name)) return false;
            m_parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return m_parameters.TryGetValue(name, out value); }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_groups.Where(g => g.name.Contains(subPath)).ToArray();
        }
    }
}
