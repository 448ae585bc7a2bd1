// Stand-in for the engine's built-in components and assets (UnityEngine): renderers, materials,
// textures, text meshes, audio, colliders and the camera, for running the game's scripts outside
// the engine. Nothing is drawn or played; each keeps the state the scripts set and read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Renderer : Component
    {
        Material materialValue;

        public bool enabled { get; set; } = true;

        public Bounds bounds { get; set; }

        // One material per renderer, made on first use.
        public Material material
        {
            // The getter hands back the one stored material, or a new default one. In Unity, the
            // first read gives this renderer its own copy of its shared material.
            get
            {
                if (materialValue == null) materialValue = new Material();
                return materialValue;
            }
            set { materialValue = value; }
        }

        internal override void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            Renderer r = (Renderer)original;
            enabled = r.enabled;
            bounds = r.bounds;
            if (r.materialValue != null) materialValue = new Material(r.materialValue);
            base.CopyFrom(original, map);
        }
    }

    public class Material : Object
    {
        public Material() { name = "Material"; }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public Color color { get; set; } = Color.white;

        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        byte[] data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipmap argument is ignored in this stub: only the base level is stored, and the data
        /// size is width × height × bytes per pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            data = new byte[width * height * BytesPerPixel(format)];
        }

        public TextureFormat format { get; private set; }

        static int BytesPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.RGB24: return 3;
                default: return 4;
            }
        }

        public void LoadRawTextureData(byte[] bytes)
        {
            if (bytes == null || bytes.Length != data.Length)
                throw new UnityException("LoadRawTextureData: wrong amount of data provided (" + (bytes == null ? 0 : bytes.Length) + " bytes, expected " + data.Length + ").");
            data = (byte[])bytes.Clone();
        }

        /// <summary>
        /// Apply does nothing in this stub. In Unity it uploads the changed pixel data to the GPU.
        /// </summary>
        public void Apply() { }

        // The screen is blank in the stand-in: the read area becomes zeros.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int bpp = BytesPerPixel(format);
            for (int y = destY; y < destY + (int)source.height && y < height; y++)
                for (int x = destX; x < destX + (int)source.width && x < width; x++)
                    if (x >= 0 && y >= 0) Array.Clear(data, (y * width + x) * bpp, bpp);
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;

        internal override void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            text = ((TextMesh)original).text;
            color = ((TextMesh)original).color;
            base.CopyFrom(original, map);
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        public void Play() { }

        public void PlayOneShot(AudioClip clip) { }

        internal override void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            clip = ((AudioSource)original).clip;
            base.CopyFrom(original, map);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        internal override void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            enabled = ((Collider)original).enabled;
            base.CopyFrom(original, map);
        }
    }

    // An orthographic camera looking along z.
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Aspect is read-only here and always follows the screen size. In Unity it can be set.
        /// </summary>
        public float aspect { get { return Screen.width / (float)Screen.height; } }

        // The first enabled camera on an active scene object (the host's scene makes one), or null.
        public static Camera main
        {
            get
            {
                foreach (Component c in Host.components)
                    if (c is Camera && ((Camera)c).enabled && c.gameObject.Running) return (Camera)c;
                return null;
            }
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            float halfW = Screen.width / 2f, halfH = Screen.height / 2f;
            return new Vector3(
                (position.x - cam.x) / (orthographicSize * aspect) * halfW + halfW,
                (position.y - cam.y) / orthographicSize * halfH + halfH,
                position.z - cam.z);
        }

        internal override void CopyFrom(Component original, Dictionary<Object, Object> map)
        {
            orthographicSize = ((Camera)original).orthographicSize;
            base.CopyFrom(original, map);
        }
    }
}
