using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace hcore
{
    /// <summary>
    /// FNV-1a hashes of a string's UTF-8 bytes: the same text gives the same number in every run.
    /// </summary>
    public static class Hash
    {
        public static uint hash(string text)
        {
            uint h = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                h = (h ^ b) * 16777619;
            }
            return h;
        }

        public static ulong hash64(string text)
        {
            ulong h = 14695981039346656037;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                h = (h ^ b) * 1099511628211;
            }
            return h;
        }
    }

    /// <summary>
    /// Base64 of the MD5 digest.
    /// </summary>
    public static class HashUtils
    {
        public static string ComputeStringHash(string text)
        {
            return ComputeStringHash(Encoding.UTF8.GetBytes(text));
        }

        public static string ComputeStringHash(byte[] data)
        {
            return Convert.ToBase64String(MD5.HashData(data));
        }
    }

    public static class TimeUtility
    {
        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long currentTimeMillis
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        }
    }

    public class InternerErrorException : Exception
    {
        public InternerErrorException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One row type of a data table; each row is filled from its columns.
    /// </summary>
    public interface Table
    {
        void Load(List<string> columns);
    }

    public interface IBaseCsvConfig
    {
        void LoadAsync(Action<bool> action = null);
        bool IsToReload();
        void Clear();
    }

    public delegate void LoadFileCallback();
}
