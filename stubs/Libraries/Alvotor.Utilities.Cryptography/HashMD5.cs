// Stand-in for the Alvotor.Utilities.Cryptography library: MD5 sums as lower-case hex text.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Alvotor.Utilities.Cryptography
{
    public static class HashMD5
    {
        /// <summary>
        /// The MD5 of the stream from its current position to its end.
        /// </summary>
        public static string Sum(Stream stream)
        {
            return Convert.ToHexStringLower(MD5.HashData(stream));
        }
    }
}
