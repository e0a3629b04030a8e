// Stand-in for the Unity engine's renderer and audio device: renderers, materials, sprites, line renderers, text meshes,
// meshes, particle systems and audio sources hold their values and draw nothing. A text mesh's new text and a sound
// that starts are printed instead.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Font : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Material : Object
    {
        public Material()
        {
            color = Color.white;
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }

        public Color color { get; set; }
    }

    public class Renderer : Component
    {
        private Material sharedMaterial;

        [NonSerialized]
        private bool instanced;

        public bool enabled { get; set; } = true;

        /// <summary>
        /// Like Unity, the first read gives this renderer its own copy of the shared material.
        /// </summary>
        public Material material
        {
            get
            {
                if (!instanced)
                {
                    sharedMaterial = sharedMaterial == null ? new Material() : new Material(sharedMaterial);
                    instanced = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];
        private Color startColor = Color.white;
        private Color endColor = Color.white;
        private float startWidth = 1;
        private float endWidth = 1;

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= positions.Length)
            {
                Array.Resize(ref positions, index + 1);
            }
            positions[index] = position;
        }

        public void SetColors(Color start, Color end)
        {
            startColor = start;
            endColor = end;
        }

        public void SetWidth(float start, float end)
        {
            startWidth = start;
            endWidth = end;
        }
    }

    /// <summary>
    /// Prints "text path: text" when the text of an active text mesh changes, and when it comes into view.
    /// </summary>
    public class TextMesh : Component
    {
        private string content = string.Empty;

        /// <summary>
        /// The text last printed, or null while out of view.
        /// </summary>
        [NonSerialized]
        internal string shown;

        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }

        public string text
        {
            get { return content; }
            set
            {
                content = value;
                // A scene's texts show once it is loaded, so that those its Awakes destroy never do.
                if (gameObject.activeInHierarchy && !Engine.building)
                {
                    Show();
                }
            }
        }

        internal void Show()
        {
            if (string.IsNullOrEmpty(content) || content == shown)
            {
                return;
            }
            shown = content;
            string path = name;
            for (Transform t = transform.parent; t != null; t = t.parent)
            {
                path = t.name + "/" + path;
            }
            Engine.Print(string.Format("text {0}: {1}", path, content));
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public Vector3[] normals { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// A colour ramp from the first key to the last, linear between the keys.
    /// </summary>
    public class Gradient
    {
        public Color[] keys = { Color.white };

        public Color Evaluate(float time)
        {
            float position = Mathf.Clamp01(time) * (keys.Length - 1);
            int index = Math.Min(Mathf.FloorToInt(position), keys.Length - 1);
            return index + 1 < keys.Length ? Color.Lerp(keys[index], keys[index + 1], position - index) : keys[index];
        }
    }

    /// <summary>
    /// A curve through points (time, value), linear between them and flat beyond the ends.
    /// </summary>
    public class AnimationCurve
    {
        private readonly List<Vector2> points = new List<Vector2>();

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            AnimationCurve curve = new AnimationCurve();
            curve.points.Add(new Vector2(timeStart, valueStart));
            curve.points.Add(new Vector2(timeEnd, valueEnd));
            return curve;
        }

        public float Evaluate(float time)
        {
            if (time <= points[0].x)
            {
                return points[0].y;
            }
            for (int i = 1; i < points.Count; i++)
            {
                if (time <= points[i].x)
                {
                    return Mathf.Lerp(points[i - 1].y, points[i].y, Mathf.InverseLerp(points[i - 1].x, points[i].x, time));
                }
            }
            return points[points.Count - 1].y;
        }
    }

    /// <summary>
    /// Alive for its start lifetime after Play, or while it emits.
    /// </summary>
    public class ParticleSystem : Component
    {
        [NonSerialized]
        private float playedAt = float.NegativeInfinity;

        [NonSerialized]
        private bool playing;

        public bool enableEmission { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startLifetime { get; set; } = 1;
        public float startSize { get; set; } = 1;
        public float emissionRate { get; set; } = 10;

        public bool isStopped
        {
            get { return !IsAlive(); }
        }

        public void Play()
        {
            playing = true;
            playedAt = Time.time;
        }

        public void Stop(bool withChildren)
        {
            if (playing)
            {
                playing = false;
                playedAt = Time.time;
            }
        }

        public bool IsAlive()
        {
            return playing && enableEmission || Time.time < playedAt + startLifetime;
        }
    }

    /// <summary>
    /// A placeholder clip that plays for a second.
    /// </summary>
    public class AudioClip : Object
    {
        internal float length
        {
            get { return 1; }
        }
    }

    /// <summary>
    /// Prints "sound clip" when a clip starts.
    /// </summary>
    public class AudioSource : Behaviour
    {
        [NonSerialized]
        private float startedAt = float.NegativeInfinity;

        [NonSerialized]
        private bool paused;

        public bool loop { get; set; }
        public bool mute { get; set; }
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;

        public bool isPlaying
        {
            get { return clip != null && !paused && (loop ? startedAt > float.NegativeInfinity : Time.time < startedAt + clip.length); }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            paused = false;
            startedAt = Time.time;
            Engine.Print("sound " + clip.name);
        }

        public void Pause()
        {
            paused = true;
        }
    }
}
