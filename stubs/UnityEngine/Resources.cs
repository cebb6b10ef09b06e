// Stand-in for the Unity engine: resources and audio. Resources.Load reads Resources/<path>.txt
// beside the program as a TextAsset; any other path is a sound, and there is no audio here, so it
// gives a silent AudioClip named by the path.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".txt");
            if (File.Exists(file))
            {
                TextAsset asset = new TextAsset();
                asset.text = File.ReadAllText(file);
                return asset;
            }
            return new AudioClip(path);
        }

        public static object Load(string path, Type type)
        {
            object asset = Load(path);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
    }

    public class TextAsset
    {
        public string text;
    }

    public class AudioClip
    {
        public string name;

        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    // A silent clip has no length, so only a looping source stays playing.
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1.0f;
        public bool loop;
        private bool _playing;

        public bool isPlaying
        {
            get { return _playing && loop; }
        }

        public void Play()
        {
            _playing = true;
        }

        public void Stop()
        {
            _playing = false;
        }

        public void PlayOneShot(AudioClip clip, float volume)
        {
        }
    }
}
