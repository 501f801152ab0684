/*
 * Builds request-to-response tables for simulated serial devices: each key is a command's bytes
 * ending in a carriage return (0xD), and each value is a function that builds the reply. Replies
 * combine article numbers packed by the FormatArticleNumber overloads with random bytes that
 * differ on every call.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMM.API
{
    internal static class SimFactory
    {
        /// <summary>
        /// Draws a new value from the shared _Random on every read.
        /// </summary>
        private static byte RByte { get { return (byte)_Random.Next(255); } }
        /// <summary>
        /// Keeps the last six digits and left-pads with zeros, so 1234567 becomes "234567" and 42
        /// becomes "000042".
        /// </summary>
        private static string FormatArticleNumber(int articleNumber)
        {
            var result = articleNumber.ToString();
            while (result.Length > 6) { result = result.Substring(1); }
            while (result.Length < 6) { result = "0" + result; }
            return result;
        }
        /// <summary>
        /// Gives the rounded hundredths, then the integer part as three little-endian bytes with
        /// higher bits dropped; 100386 gives { 0x00, 0x22, 0x88, 0x01 }.
        /// </summary>
        private static byte[] FormatArticleNumber(double articleNumber)
        {
            var major = (int)articleNumber;
            articleNumber = (articleNumber - major) * 100;
            var minor = (byte)Math.Round(articleNumber);
            return new byte[] { minor, (byte)major, (byte)(major >> 8), (byte)(major >> 16) };
        }


        public static Dictionary<List<byte>, Func<List<byte>>> Generic(float fwArticleNumber, Version fwVersion, float hwArticleNumber, float sysArticleNumber)
        {
            // Truncates the firmware article number to an integer first.
            var articleString = FormatArticleNumber((int)fwArticleNumber);
            var hwAN = FormatArticleNumber(hwArticleNumber);
            var sysAN = FormatArticleNumber(sysArticleNumber);

            // The ID reply holds six ASCII digits, then the version's Major in the high nibble
            // plus Minor (2.3.5 gives 0x23), the Build byte and a random byte. The RI reply is 21
            // bytes: hardware article bytes, four random, system article bytes, four zeros and
            // five random.
            return new Dictionary<List<byte>, Func<List<byte>>>
            {
                {
                    new List<byte>()
                    {
                        (byte)'I', //73
                        (byte)'D', //68
                        0xD
                    },
                    () => new List<byte>()
                    {
                        (byte)articleString[0],
                        (byte)articleString[1],
                        (byte)articleString[2],
                        (byte)articleString[3],
                        (byte)articleString[4],
                        (byte)articleString[5],
                        (byte)((fwVersion.Major << 4) + fwVersion.Minor),
                        (byte)fwVersion.Build,
                        RByte
                    }
                },
                {
                    new List<byte>()
                    {
                        (byte)'R', //82
                        (byte)'I', //73
                        0xD
                    },
                    () => new List<byte>(){
                        hwAN[0],
                        hwAN[1],
                        hwAN[2],
                        hwAN[3],
                        RByte,
                        RByte,
                        RByte,
                        RByte,
                        sysAN[0],
                        sysAN[1],
                        sysAN[2],
                        sysAN[3],
                        0x0,
                        0x0,
                        0x0,
                        0x0,
                        RByte,
                        RByte,
                        RByte,
                        RByte,
                        RByte
                    }
                },
            };
        }
        public static Dictionary<List<byte>, Func<List<byte>>> K17a(Version fwVersion) => Generic(190082, fwVersion, 100401.01f, 100386);

        static Random _Random = new Random();
    }
}
