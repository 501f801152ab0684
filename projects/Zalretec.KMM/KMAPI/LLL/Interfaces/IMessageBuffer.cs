using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.LLL.Interfaces
{
    /// <summary>
    /// Interface provides methods to correlate byte array parts from serial port to messages as a buffer. 
    /// </summary>
    internal interface IMessageBuffer
    {
        /// <summary>
        /// Timespan how long a part of a message is kept in this buffer.
        /// </summary>
        TimeSpan Timeout { get; set; }
        /// <summary>
        /// How many bytes are receiveds since last pull.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Returns the buffer content as byte array.
        /// </summary>
        /// <returns>Buffer content as byte array.</returns>
        byte[] GetTotalContent();

        /// <summary>
        /// Checks whether the received bytes since last pull contain the given sequence within the given length
        /// </summary>
        /// <param name="sequence">Searched sequence</param>
        /// <param name="length">Length where the sequence schould be placed</param>
        /// <returns></returns>
        bool Contains(List<byte> sequence, int length);

        /// <summary>
        /// Adds an array to the buffer under the current timestamp.
        /// </summary>
        /// <param name="array">new array</param>
        void Add(byte[] array);

        /// <summary>
        /// Pulls given number of bytes from the buffer starting the given index.
        /// <para>Index starts after last pull.</para>
        /// </summary>
        /// <param name="index">Start index where the pulled array should begin</param>
        /// <returns>Pulled array</returns>
        List<byte> Pull(int index);

        /// <summary>
        /// Pull array starting with the given sequence.
        /// </summary>
        /// <param name="sequence">Array of start</param>
        /// <returns>Pulled array</returns>
        /// <exception cref="ApplicationException">Given array is not received.</exception>
        List<byte> Pull(List<byte> sequence);

        /// <summary>
        /// Pulls given number of bytes from the buffer starting the given index.
        /// <para>Index starts after last pull.</para>
        /// </summary>
        /// <param name="index">Start index where the pulled array should begin</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>Pulled array</returns>
        List<byte> Pull(int index, int length);

        /// <summary>
        /// Pull array of a fixed length, starting with the given sequence.
        /// </summary>
        /// <param name="sequence">Array of start</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>Pulled array</returns>
        /// <exception cref="ApplicationException">Given array is not received or the length is smaller than given array to find.</exception>
        List<byte> Pull(List<byte> sequence, int length);

        /// <summary>
        /// Checks whether the whole array occures in the received bytes since last pull and pulls it.
        /// </summary>
        /// <param name="sequence">Array to pull</param>
        /// <param name="array">Array which was pulled. Should be null</param>
        /// <returns>True, if array occurred in the buffer content, yet</returns>
        bool TryPull(List<byte> sequence, out List<byte> array);

        /// <summary>
        /// Checks whether the whole array occures in the received bytes since last pull and pulls it.
        /// </summary>
        /// <param name="sequence">Array to pull</param>
        /// <param name="array">Array which was pulled</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>True, if array occurred in the buffer content, yet</returns>
        bool TryPull(List<byte> sequence, int length, out List<byte> array);

        /// <summary>
        /// Checks whether the whole array occures in the received bytes since last pull and pulls it.
        /// </summary>
        /// <param name="sequence">Array to pull</param>
        /// <param name="array">Array which was pulled</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>True, if array occurred in the buffer content, yet</returns>
        bool TryPull(string sequence, int length, out List<byte> array);
    }
}
