// Stand-in for the engine's assets. Engine-made content has no real form here: an AssetBundle is
// the "UnityFS" signature followed by one asset name a line, a loaded asset is a plain named
// object of the asked type, a Texture2D keeps the bytes it was given, and Resources reads files
// from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4,
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        byte[] data = new byte[0];

        Texture2D() : this(2, 2)
        {
        }

        /// <summary>The size is the engine's placeholder until an image is loaded.</summary>
        public Texture2D(int width, int height, TextureFormat format = TextureFormat.RGBA32, bool mipChain = false, bool linear = false)
        {
        }

        public bool LoadImage(byte[] bytes)
        {
            data = bytes;
            return true;
        }

        public byte[] GetRawTextureData()
        {
            return data;
        }
    }

    public class TextAsset : Object
    {
        TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public class AudioClip : Object
    {
    }

    public class AnimationClip : Object
    {
    }

    public class AssetBundle : Object
    {
        static readonly byte[] signature = Encoding.UTF8.GetBytes("UnityFS");
        string[] assetNames;

        /// <summary>Null when the data does not start with the signature.</summary>
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            if (binary == null || binary.Length < signature.Length)
                return null;
            for (int i = 0; i < signature.Length; i++)
                if (binary[i] != signature[i])
                    return null;
            var names = new List<string>();
            foreach (var line in Encoding.UTF8.GetString(binary, signature.Length, binary.Length - signature.Length).Split('\n'))
                if (line.Trim().Length > 0)
                    names.Add(line.Trim());
            return new AssetBundle { assetNames = names.ToArray() };
        }

        public string[] GetAllAssetNames()
        {
            return assetNames;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            if (Array.IndexOf(assetNames, name) < 0)
                return null;
            if (typeof(T) == typeof(GameObject))
            {
                var go = new GameObject(name);
                go.SetActive(false);
                return go as T;
            }
            var asset = (Object)Activator.CreateInstance(typeof(T), true);
            asset.name = name;
            return (T)asset;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }

    public static class Resources
    {
        /// <summary>The folder that plays the part of the project's Resources folders.</summary>
        public static string path { get; set; } = Path.Combine(Path.GetTempPath(), "FrameWorkStandIn", "Resources");

        /// <summary>The file of that name with any extension, as a TextAsset; null when absent.</summary>
        public static Object Load(string name)
        {
            var full = Path.Combine(path, name);
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            foreach (var file in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(name) };
            return null;
        }
    }
}
