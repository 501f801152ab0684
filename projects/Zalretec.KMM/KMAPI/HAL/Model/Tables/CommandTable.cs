/*
 * Builds and sends a command with parameters over the serial link and spreads the reply across the
 * table's data points. AssignConnection must run first: it binds a reset delegate and a send
 * delegate to the communicator, and the send delegate requests Length bytes, the sum of the data
 * point sizes. Send then either fires a reset without waiting for a reply, or checks each
 * placeholder's type and range, substitutes it, sends the result and gives each data point, in
 * list order, the next Size bytes of the reply. Timestamp records the last completed send.
 */
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model.Tables
{
    public class CommandTable : Table, ICommandTable
    {
        /// <summary>
        /// Set by AssignConnection and invoked only in the ResetToDefault branch of Send.
        /// </summary>
        private Action<string> _SendReset = null;

        /// <summary>
        /// Takes the finished command text and returns the reply bytes; while it is null, Send
        /// throws after the placeholder checks.
        /// </summary>
        private Func<string, List<byte>> _SendFunction = null;

        public IDataPoint this[int indexer]
        {
            get { return _DataPointsList[indexer]; }
        }

        public DateTime Timestamp { get; private set; }

        public string Hint { get; internal set; }

        public string Warning { get; internal set; }

        public int Count
        {
            get { return _DataPointsList.Count; }
        }

        public int Length
        {
            // Recomputed on every read, so adding data points changes how many bytes the next send
            // requests.
            get { return _DataPointsList.Sum(p => p.Size); }
        }

        /// <summary>
        /// Order matters: each data point's position fixes the offset of its bytes in the reply.
        /// </summary>
        public List<IDataPoint> _DataPointsList = new List<IDataPoint>();

        /// <summary>
        /// Holds one entry per placeholder, matched by position to the strings passed to Send.
        /// </summary>
        public Parameter[] Placeholders { get; internal set; } = new Parameter[0];

        /// <summary>
        /// Shares the connection delegates and copies the tag; data points, placeholders, hint and
        /// warning are not copied. The send delegate still reads Length from the table it was bound
        /// on, not from this copy.
        /// </summary>
        protected CommandTable(CommandTable other)
            : base(other)
        {
            _SendFunction = other._SendFunction;
            _SendReset = other._SendReset;

            KMMTag = other.KMMTag;
        }

        public CommandTable() : base()
        {
        }

        public CommandTable(Table dataTable) : base(dataTable)
        {
        }

        internal void AssignConnection(SerialCommunicator serialCommunicator)
        {
            // The reset path sends without reading a reply.
            _SendReset = (string cmd) =>
            {
                serialCommunicator.SendWithoutResponse(cmd);
            };

            _SendFunction = (string cmd) =>
            {
                return serialCommunicator.Send(cmd, Length);
            };
        }

        public override string ToString()
        {
            return String.Format("{0} ({1})[{2}]", Information, Command, Count);
        }

        #region IEnumerator

        /// <summary>
        /// Both enumerators walk the same list, so foreach order is the order in which the reply is
        /// sliced.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _DataPointsList.GetEnumerator();
        }

        IEnumerator<IDataPoint> IEnumerable<IDataPoint>.GetEnumerator()
        {
            return _DataPointsList.GetEnumerator();
        }

        #endregion IEnumerator

        #region ICommandTable

        public void Send(params string[] placeholders)
        {
            // A reset command skips placeholder handling entirely, sends Command unchanged and
            // only refreshes Timestamp; data points keep their previous values.
            if (KMMTag == Zalretec.KM.Framework.Enumerations.KMMTag.ResetToDefault)
            {
                _SendReset(Command);
                Timestamp = DateTime.Now;
                return;
            }

            // A null array skips this count check; otherwise the count must equal
            // Placeholders.Length, so two symbols need exactly two strings.
            if (placeholders != null && placeholders.Length != Placeholders.Length)
            {
                throw new ArgumentException(
                    String.Format("Num of placeholders for command {0} was {1} instead of {2}",
                    Command, placeholders.Length, Placeholders.Length));
            }

            string cmd = Command;

            // Each placeholder is checked and replaced in order; the first failure throws, and
            // nothing is sent.
            for (int i = 0; i < Placeholders.Length; i++)
            {
                if (Placeholders[i].Type == typeof(string))
                {
                    // String placeholders are inserted as given, with no range check; Replace
                    // substitutes every occurrence of the symbol.
                    cmd = cmd.Replace(Placeholders[i].Symbol, placeholders[i]);
                    continue;
                }

                // Each numeric branch parses the text only to get a number for the range check;
                // the command receives the caller's original text, not a reformatted value.
                double value;

                if (Placeholders[i].Type == typeof(sbyte))
                {
                    sbyte parameter = 0;
                    if (placeholders[i].TryToSByte(out parameter))
                    {
                        value = parameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for sbyte placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(byte))
                {
                    // Unsigned types also accept the signed form, so "-1" passes for a byte
                    // placeholder with value -1 and then depends on Min and Max.
                    byte parameter = 0;
                    sbyte sbyteParameter = 0;
                    if (placeholders[i].TryToByte(out parameter))
                    {
                        value = parameter;
                    }
                    else if (placeholders[i].TryToSByte(out sbyteParameter))
                    {
                        value = sbyteParameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for byte placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(short))
                {
                    short parameter = 0;
                    if (placeholders[i].TryToShort(out parameter))
                    {
                        value = parameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for short placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(ushort))
                {
                    ushort parameter = 0;
                    // Uses the same fallback as byte: text that is not a valid ushort may still
                    // pass as a short.
                    short signedParameter = 0;
                    if (placeholders[i].TryToUShort(out parameter))
                    {
                        value = parameter;
                    }
                    else if (placeholders[i].TryToShort(out signedParameter))
                    {
                        value = signedParameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for ushort placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(int))
                {
                    int parameter = 0;
                    if (placeholders[i].TryToInt(out parameter))
                    {
                        value = parameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for int placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(uint))
                {
                    uint parameter = 0;
                    int signedParameter = 0;
                    if (placeholders[i].TryToUInt(out parameter))
                    {
                        value = parameter;
                    }
                    else if (placeholders[i].TryToInt(out signedParameter))
                    {
                        value = signedParameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for uint placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(long))
                {
                    long parameter = 0;
                    if (placeholders[i].TryToLong(out parameter))
                    {
                        value = parameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for long placeholder!");
                    }
                }
                else if (Placeholders[i].Type == typeof(ulong))
                {
                    ulong parameter = 0;
                    long signedParameter = 0;
                    if (placeholders[i].TryToULong(out parameter))
                    {
                        value = parameter;
                    }
                    else if (placeholders[i].TryToLong(out signedParameter))
                    {
                        value = signedParameter;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid parameter for ulong placeholder!");
                    }
                }
                else
                {
                    // Any other Type, such as float, is rejected with a FormatException.
                    throw new FormatException(String.Format("Invalid placeholder type! was {0}", Placeholders[i].Type));
                }

                // The range is enforced only when both bounds are set; with Min 0 and Max 100,
                // "150" throws here while "100" passes.
                if (Placeholders[i].Min == null ||
                    Placeholders[i].Max == null ||
                    Placeholders[i].Min <= value &&
                    value <= Placeholders[i].Max)
                {
                    cmd = cmd.Replace(Placeholders[i].Symbol, placeholders[i]);
                }
                else
                {
                    throw new ArgumentException(
                        String.Format("Value out of range! Value is {0} and should be between {1} and {2}.",
                        value, Placeholders[i].Min, Placeholders[i].Max));
                }
            }

            // The null-conditional call sends an unconnected table to the null check below rather
            // than to a NullReferenceException.
            List<byte> receivedBytes = _SendFunction?.Invoke(cmd);

            if (receivedBytes == null)
            {
                throw new AggregateException($"Send function for command {Command} not defined!");
            }

            int index = 0;

            // Each entry must be a DataPoint for the cast to succeed, since AssignRawValue is
            // internal to that class. Sizes 1, 2 and 4 take offsets 0, 1 and 3, seven bytes in
            // all. A reply shorter than that throws from the list indexer partway through, leaving
            // the earlier points already updated.
            foreach (DataPoint dataPoint in this)
            {
                byte[] tmpArray = new byte[dataPoint.Size];

                for (int i = 0; i < dataPoint.Size; i++)
                {
                    tmpArray[i] = receivedBytes[index + i];
                }

                dataPoint.AssignRawValue(tmpArray);

                index += dataPoint.Size;
            }

            // Set only after every point has been filled.
            Timestamp = DateTime.Now;
        }

        #endregion ICommandTable
    }
}
