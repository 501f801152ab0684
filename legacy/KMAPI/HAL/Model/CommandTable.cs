/*
 * A CommandTable holds a command text that can carry placeholders, together with the data points
 * that its reply fills. Send checks the caller's values and puts them into Command, then passes
 * the result to the function that AssignConnection set. It splits the returned bytes across the
 * points in list order, giving each point the next Size bytes. Without AssignConnection, Send
 * still checks the placeholders and returns true, but it leaves the points unchanged. Of the
 * internally set Hint, Warning, ControlsData and Placeholders, only Placeholders affects Send.
 */
using System;
using System.Collections.Generic;
using Zalretec.KMAPI.Model;

namespace Zalretec.KMAPI.HAL.Model
{
    public class CommandTable : DataTable
    {

        #region PUBLIC PROPERTIES
        internal string ControlsData { get; set; }
        public string Hint { get; internal set; }
        public string Warning { get; internal set; }
        /// <summary>
        /// Starts empty, so a table with no placeholders accepts only a call with no arguments.
        /// </summary>
        public Parameter[] Placeholders { get; internal set; } = new Parameter[0];
        #endregion


        #region PRIVATE 
        /// <summary>
        /// Null until AssignConnection runs; it takes the finished command text and returns the
        /// reply bytes.
        /// </summary>
        private Func<string, List<byte>> _SendFunction;
        #endregion


        #region CTOR
        /// <summary>
        /// Both this constructor and the base constructor take other's list itself, so the two
        /// tables share and update the same data point objects.
        /// </summary>
        protected CommandTable(CommandTable other) : base(other)
        {
            _DataPointsList = other._DataPointsList;
        }
        public CommandTable()
        {
            _DataPointsList = new List<DataPoint>();
        }

        /// <summary>
        /// Copies Command, Information and UserLevel through the base, then replaces the inherited
        /// list with a new empty one, so no points carry over.
        /// </summary>
        public CommandTable(DataTable dataTable) : base(dataTable)
        {
            _DataPointsList = new List<DataPoint>();
        }
        #endregion


        #region PUBLIC MEMBER

        /// <summary>
        /// Sends a command to the address using the command details. Command text may contain placeholders like '$0$' or '$1$' which will be replaced by the given 'placeholders'.
        /// </summary>
        /// <returns><see langword="true"/> if the correct number of placeholders a given and all placeholders are in the given range</returns>
        public bool Send(params string[] placeholders)
        {
            // Set placeholders in command string
            if (placeholders.Length != Placeholders.Length) return false;               // Number mismatch
            // Works on a copy so that Command keeps its placeholder symbols for later calls.
            string tempCmd = Command;
            for (int i = 0; i < Placeholders.Length; i++)
            {
                // String placeholders skip parsing and range checks and are inserted exactly as
                // given.
                if (Placeholders[i].Type == typeof(string))
                {
                    tempCmd = tempCmd.Replace(Placeholders[i].Symbol, placeholders[i]);
                    continue;
                }

                // Each numeric branch parses through the matching TryTo helper and widens the
                // value to double for the range check. A parse failure returns false before
                // anything is sent. A Type outside sbyte to ulong throws FormatException, which
                // sits outside the try and reaches the caller.
                var parsedValue = 0.0;
                // Parse
                if (Placeholders[i].Type == typeof(sbyte))
                {
                    if (placeholders[i].TryToSByte(out sbyte valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(byte))
                {
                    if (placeholders[i].TryToByte(out byte valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(short))
                {
                    if (placeholders[i].TryToShort(out short valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(ushort))
                {
                    if (placeholders[i].TryToUShort(out ushort valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(int))
                {
                    if (placeholders[i].TryToInt(out int valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(uint))
                {
                    if (placeholders[i].TryToUInt(out uint valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(long))
                {
                    if (placeholders[i].TryToLong(out long valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else if (Placeholders[i].Type == typeof(ulong))
                {
                    if (placeholders[i].TryToULong(out ulong valueX))
                    {
                        parsedValue = valueX;
                    }
                    else return false;
                }
                else throw new FormatException($"Invalid placeholder type! was {Placeholders[i].Type}");

                // Check min-max-range
                if (Placeholders[i].Min != null &&
                    Placeholders[i].Max != null &&
                    !(Placeholders[i].Min <= parsedValue &&
                    parsedValue <= Placeholders[i].Max))
                {
                    // Bounds are inclusive and apply only when both Min and Max are set; with Min
                    // 0 and Max 100, the text '150' parses to 150 and returns false here.
                    return false;
                }
                // The caller's original text, not the parsed number, goes into the command, and
                // Replace swaps every occurrence of the symbol.
                tempCmd = tempCmd.Replace(Placeholders[i].Symbol, placeholders[i]);
            }

            // Send command, assign to raw data points
            try
            {
                // With no send function the reply is empty, so the points keep their old values
                // and Send still returns true.
                var data = _SendFunction?.Invoke(tempCmd) ?? new List<byte>();
                if (data.Count > 0)
                {
                    // counter marks where the current point's bytes begin; for sizes 2 and 4, the
                    // first point takes bytes 0–1 and the second takes bytes 2–5.
                    int counter = 0;
                    foreach (var item in this)
                    {
                        byte[] bytes = new byte[item.Size];
                        for (int i = 0; i < item.Size; i++)
                        {
                            // A reply shorter than ByteSize makes this index fail, and the catch
                            // turns that into false, though points before the gap are already
                            // assigned. Bytes beyond ByteSize are ignored.
                            bytes[i] = data[counter + i];
                        }
                        item.AssignRawValue(bytes);
                        counter += item.Size;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion


        #region INTERNAL
        public override void AssignConnection(Drive drive)
        {
            // ByteSize is read inside the lambda on every call, so points added after binding
            // still count toward the expected reply length.
            _SendFunction = (cmd) => drive.Send(cmd, ByteSize);
        }
        #endregion
    }
}
