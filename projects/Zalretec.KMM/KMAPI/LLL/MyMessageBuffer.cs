using Zalretec.KMAPI.LLL.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.LLL
{
    /// <summary>
    /// Class to correlate byte array parts from serial port to messages as a buffer. 
    /// </summary>
    internal class MyMessageBuffer : IMessageBuffer
    {
        #region Properties

        /// <summary>
        /// Timespan how long a part of a message is kept in this buffer.
        /// </summary>
        public System.TimeSpan Timeout { get; set; } = new TimeSpan(0);
        public int Count
        {
            get
            {
                // First remove outdated items
                this.CleanUp();

                // Sum the length of all stored byte arrays
                return _Buffer.Select(m => m.Value.Length).Sum();
            }
        }
        #endregion Properties


        #region Fields

        /// <summary>
        /// Buffer for received bytes by timestamp
        /// </summary>
        private List<KeyValuePair<DateTime, byte[]>> _Buffer = new List<KeyValuePair<DateTime, byte[]>>();

        #endregion Fields

        #region Methods


        /// <summary>
        /// Removes all items from buffer that expired.
        /// </summary>
        private void CleanUp()
        {
            // A zero or negative Timeout disables expiry. The default is zero, so nothing is
            // dropped unless Timeout is set.
            if (this.Timeout.Ticks > 0)
            {
                // Entries are appended in arrival order, so only the front can be expired; the
                // loop stops at the first entry that is still young enough.
                while (_Buffer.Count > 0 && _Buffer[0].Key < DateTime.Now - this.Timeout)
                {
                    _Buffer.RemoveAt(0);    // Recieve buffer forgets messages that arrived at least x times the set timeout before where x should be > 1. In standard x is set to 2.
                }
            }
        }

        /// <summary>
        /// Returns the buffer content as byte array.
        /// </summary>
        /// <returns>Buffer content as byte array.</returns>
        public byte[] GetTotalContent()
        {
            // Clean up..
            this.CleanUp();

            // Merge array entries to one array
            List<byte> total = new List<byte>();
            // Chunks are merged in arrival order, so an index into this array matches the chunk
            // walk done by Pull.
            for (int i = 0; i < _Buffer.Count; i++)
            {
                total.AddRange(_Buffer[i].Value);
            }

            return total.ToArray();
        }

        /// <summary>
        /// Checks whether the received bytes since last pull contain the given sequence within the given length
        /// </summary>
        /// <param name="sequence">Searched sequence</param>
        /// <param name="length">Length where the sequence schould be placed</param>
        /// <returns></returns>
        public bool Contains(List<byte> sequence, int length)
        {
            if (sequence.Count > length)
            {
                return false;
            }
            else
            {
                byte[] total = this.GetTotalContent();

                // The sequence may start only where `length` bytes fit from that position on. With
                // an empty sequence, the result is true whenever length does not exceed the
                // content length.
                for (int i = 0; i <= total.Length - length; i++)
                {
                    bool isEqual = true;
                    for (int j = 0; j < sequence.Count; j++)
                    {
                        if (total[i + j] != sequence[j])
                        {
                            isEqual = false;
                            break;
                        }
                    }

                    if (isEqual)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Adds an array to the buffer under the current timestamp.
        /// </summary>
        /// <param name="array">new array</param>
        public void Add(byte[] array)
        {
            // First clean up outdated items
            this.CleanUp();

            // CleanUp relies on entries being appended in time order with this timestamp.
            _Buffer.Add(new KeyValuePair<DateTime, byte[]>(DateTime.Now, array));
        }

        /// <summary>
        /// Pulls given number of bytes from the buffer starting the given index.
        /// <para>Index starts after last pull.</para>
        /// </summary>
        /// <param name="start">Start index where the pulled array should begin</param>
        /// <returns>Pulled array</returns>
        public List<byte> Pull(int index)
        {
            // Determine linear index start value.
            int i = 0;
            // With `>`, an index equal to a chunk's length stays in that chunk. That chunk then
            // gives no bytes, and the pull continues with the next chunks. An index past the end
            // of the content, or an empty buffer, throws from the list indexer.
            while (index > _Buffer[i].Value.Length)
            {
                //Linear index acc. to chunk.
                index -= _Buffer[i++].Value.Length;
            }

            // Result array
            List<byte> result = new List<byte>();

            // Bytes before the index stay in this chunk under its original timestamp, so they
            // expire with the rest of that chunk. Everything from the index to the end of the
            // buffer is returned.
            KeyValuePair<DateTime, byte[]> entry = _Buffer[i];

            // Copy first part of result from Entry
            result.AddRange(entry.Value.Skip(index));

            // Store rest of entry in buffer without result array
            _Buffer[i] = new KeyValuePair<DateTime, byte[]>(entry.Key, entry.Value.Take(index).ToArray());

            // next chunk
            i++;

            //  Copy rest chunks
            while (i < _Buffer.Count)
            {
                result.AddRange(_Buffer[i].Value);
                // i is not incremented because RemoveAt shifts the next chunk into position i.
                _Buffer.RemoveAt(i); // Remove chunk from buffer. It is received completely.
            }

            // Clean up... to be sure
            this.CleanUp();

            // return resulting array
            return result;
        }

        /// <summary>
        /// Pull array starting with the given sequence.
        /// </summary>
        /// <param name="sequence">Array of start</param>
        /// <returns>Pulled array</returns>
        /// <exception cref="ApplicationException">Given array is not received.</exception>
        public List<byte> Pull(List<byte> sequence)
        {
            byte[] total = this.GetTotalContent();

            for (int i = 0; i <= total.Length - sequence.Count; i++)
            {
                bool isEqual = true;
                for (int j = 0; j < sequence.Count; j++)
                {
                    if (total[i + j] != sequence[j])
                    {
                        isEqual = false;
                        break;
                    }
                }

                if (isEqual)
                {
                    // The index comes from GetTotalContent, which already cleaned up. Pull(int)
                    // does not clean up before walking the chunks, so this index still lines up.
                    return this.Pull(i);
                }
            }

            throw new ApplicationException("This buffer doesn't contain the given part!");
        }

        /// <summary>
        /// Pulls given number of bytes from the buffer starting the given index.
        /// <para>Index starts after last pull.</para>
        /// </summary>
        /// <param name="index">Start index where the pulled array should begin</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>Pulled array</returns>
        public List<byte> Pull(int index, int length)
        {
            // Returning early leaves the buffer untouched, and avoids indexing an empty buffer.
            if (length == 0)
            {
                return new List<byte>();
            }
            int i = 0;

            // Determine linear index start value.
            while (index > _Buffer[i].Value.Length)
            {
                //Linear index acc. to chunk.
                index -= _Buffer[i++].Value.Length;
            }

            // Result array
            List<byte> result = new List<byte>();

            KeyValuePair<DateTime, byte[]> entry = _Buffer[i];

            // Copy first part of result from Entry
            result.AddRange(entry.Value.Skip(index).Take(Math.Min(length, entry.Value.Length - index)));

            // Store rest of entry in buffer without result array
            _Buffer[i] = new KeyValuePair<DateTime, byte[]>(entry.Key, entry.Value.Take(index).Concat(entry.Value.Skip(index + result.Count)).ToArray());

            // Store length from last chunk
            length -= result.Count;

            // Get rest of the message in further chunks
            while (length > 0)
            {
                // This throws when fewer bytes remain than requested. Emptied chunks are kept;
                // they add nothing to Count and expire by their timestamp.
                entry = _Buffer[++i];

                int elementLength = Math.Min(length, entry.Value.Length);
                result.AddRange(entry.Value.Take(elementLength));
                _Buffer[i] = new KeyValuePair<DateTime, byte[]>(entry.Key, entry.Value.Skip(elementLength).ToArray());

                length -= elementLength;
            }

            // Clean up...
            this.CleanUp();

            return result;
        }

        /// <summary>
        /// Pull array of a fixed length, starting with the given sequence.
        /// </summary>
        /// <param name="sequence">Array of start</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>Pulled array</returns>
        /// <exception cref="ApplicationException">Given array is not received or the length is smaller than given array to find.</exception>
        public List<byte> Pull(List<byte> sequence, int length)
        {
            // Check that length fits for sequence
            if (length < sequence.Count)
            {
                throw new ApplicationException("Length has to be greater than length of part!");
            }

            byte[] total = this.GetTotalContent();

            // A match counts only where the full length fits behind its start. Example: with 10
            // bytes and length 4, starts 0 to 6 are tried. This is the same bound Contains uses.
            for (int i = 0; i <= total.Length - length; i++)
            {
                bool isEqual = true;
                for (int j = 0; j < sequence.Count; j++)
                {
                    if (total[i + j] != sequence[j])
                    {
                        isEqual = false;
                        break;
                    }
                }

                if (isEqual)
                {
                    return this.Pull(i, length);
                }
            }

            throw new ApplicationException("This buffer doesn't contain the given part!");
        }

        /// <summary>
        /// Checks whether the whole array occures in the received bytes since last pull and pulls it.
        /// </summary>
        /// <param name="sequence">Array to pull</param>
        /// <param name="array">Array which was pulled. Should be null</param>
        /// <returns>True, if array occurred in the buffer content, yet</returns>
        public bool TryPull(List<byte> sequence, out List<byte> array)
        {
            // With length equal to sequence.Count, Contains tries the same start positions as
            // Pull(sequence), so that Pull does not throw after a true result.
            if (this.Contains(sequence, sequence.Count))
            {
                array = this.Pull(sequence);
                return true;
            }
            else
            {
                array = null;
                return false;
            }
        }

        /// <summary>
        /// Checks whether the whole array occures in the received bytes since last pull and pulls it.
        /// </summary>
        /// <param name="sequence">Array to pull</param>
        /// <param name="array">Array which was pulled</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>True, if array occurred in the buffer content, yet</returns>
        public bool TryPull(List<byte> sequence, int length, out List<byte> array)
        {
            // A zero length succeeds without looking at the sequence or the buffer.
            if (length == 0)
            {
                array = new List<byte>();
                return true;
            }
            if (this.Contains(sequence, length))
            {
                array = this.Pull(sequence, length);
                return true;
            }
            else
            {
                array = null;
                return false;
            }
        }

        /// <summary>
        /// Checks whether the whole array occures in the received bytes since last pull and pulls it.
        /// </summary>
        /// <param name="sequence">Array to pull</param>
        /// <param name="array">Array which was pulled</param>
        /// <param name="length">Length of the pulled array</param>
        /// <returns>True, if array occurred in the buffer content, yet</returns>
        public bool TryPull(string sequence, int length, out List<byte> array)
        {
            if (length == 0)
            {
                array = new List<byte>();
                return true;
            }
            else
            {
                // Each char is cast to byte, keeping only its low 8 bits. Characters above 255
                // therefore match a different byte.
                return TryPull(sequence.Select(c => (byte)c).ToList(), length, out array);
            }

        }
        #endregion Methods

    }
}
