// Stand-in for the Unity engine: assets (Texture, Texture2D, RenderTexture, Sprite, Font, Resources, AssetBundle), Camera and GL; no pixels are kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static partial class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                tex.width = ReadInt32BigEndian(data, 16);
                tex.height = ReadInt32BigEndian(data, 20);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        tex.height = (data[i + 5] << 8) | data[i + 6];
                        tex.width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        private static int ReadInt32BigEndian(byte[] data, int offset) => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
    }

    public partial class RenderTexture : Texture
    {
        private bool _created;
        internal Color _clearedTo;

        public static RenderTexture active { get; set; }

        /// <summary>
        /// The depth argument is ignored, unlike Unity, which keeps it as the texture's depth
        /// buffer bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => _created = true;

        public void Release() => _created = false;
    }

    public enum SpriteMeshType
    {
        Tight
    }

    public sealed partial class Sprite : Object
    {
        /// <summary>
        /// The rect, pivot and other arguments are ignored and only the texture's name is kept,
        /// unlike Unity, which builds the sprite's geometry from them.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            return new Sprite { name = texture != null ? texture.name : "" };
        }
    }

    public sealed partial class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    public partial class Resources
    {
        // The project ships no Resources folder, so nothing is found there.
        public static T Load<T>(string path) where T : Object => null;

        /// <summary>
        /// Each call makes a new object named after the path's file name, unlike Unity, which
        /// returns the same shared built-in asset.
        /// </summary>
        public static Object GetBuiltinResource(Type type, string path)
        {
            var obj = (Object)EngineLoop.NewInstance(type);
            obj.name = Path.GetFileNameWithoutExtension(path);
            return obj;
        }

    }

    // The stand-in bundle format is a plain text file: one asset name a line; each asset loads as a GameObject of that name.
    public sealed partial class AssetBundle : Object
    {
        private readonly Dictionary<string, GameObject> _assets = new Dictionary<string, GameObject>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null)
            {
                return null;
            }
            var bundle = new AssetBundle();
            string[] lines = Encoding.UTF8.GetString(binary).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            foreach (string line in lines)
            {
                bundle._assets[line] = null;
            }
            return bundle;
        }

        public Object LoadAsset(string name)
        {
            if (!_assets.ContainsKey(name))
            {
                return null;
            }
            if (_assets[name] == null)
            {
                _assets[name] = EngineLoop.CreatePrefab(name);
            }
            return _assets[name];
        }
    }

    public partial class Camera : Behaviour
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    public static partial class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            if (clearColor && RenderTexture.active != null)
            {
                RenderTexture.active._clearedTo = backgroundColor;
            }
        }
    }
}
