// Stand-in for Unity's asset and media types (Unity is not rebuilt): AudioSource and Animator record
// what they were told to play; curves and gradients hold their keys; Texture2D encodes a real PNG of
// blank pixels (the renderer is not rebuilt).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        // Host/test view: how many times Play was called.
        public int PlayCount { get; private set; }

        public void Play()
        {
            // Only counts the call; Unity plays the clip through the audio system.
            PlayCount++;
        }
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>
        /// Empty here, so nothing is recorded; Unity's Animator moves to the named state.
        /// </summary>
        public void Play(string stateName)
        {
        }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f)
        {
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    // Hermite segments between keys; an empty curve evaluates to 0, as Unity's.
    [Serializable]
    public sealed class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
        }

        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 0; i + 1 < keys.Length; i++)
            {
                Keyframe k0 = keys[i], k1 = keys[i + 1];
                if (time <= k1.time)
                {
                    float dt = k1.time - k0.time, s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
                    return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                        + (3f * s2 - 2f * s3) * k1.value + (s3 - s2) * dt * k1.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public sealed class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // Any name yields a shader, created on first request and reused after that; Unity
            // returns null for a shader it cannot find.
            if (!known.TryGetValue(name, out Shader s))
            {
                known[name] = s = new Shader { name = name };
            }
            return s;
        }
    }

    public sealed class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// The format and mipChain arguments are ignored and no pixel storage is kept; Unity
        /// allocates the texture in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        // Nothing is rendered, so there is nothing to read: the pixels stay blank.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        // An 8-bit RGB PNG of width x height black pixels.
        public byte[] EncodeToPNG()
        {
            // Always an RGB PNG without alpha, whatever format was asked for; Unity encodes the
            // texture's actual pixels and keeps alpha in formats that carry it.
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Fastest, true))
            {
                z.Write(new byte[(width * 3 + 1) * height]);
            }
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] bytes = new byte[data.Length + 12];
            BigEndian(bytes, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(bytes, 4);
            data.CopyTo(bytes, 8);
            BigEndian(bytes, data.Length + 8, Crc(bytes, 4, data.Length + 4));
            s.Write(bytes);
        }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint Crc(byte[] b, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
