/*
 * Describes one placeholder of a command string: the Symbol to replace, the Type its text must
 * parse as, and optional Min and Max bounds that CommandTable.Send enforces only when both are
 * set.
 */
using Zalretec.KMAPI.HAL.Enumerations;
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model
{
    public struct Parameter
    {
        public string Name { get; internal set; }

        public string Symbol { get; internal set; }

        public Type Type { get; internal set; }

        public ByteOrder Ending { get; internal set; }

        public double? Min { get; internal set; }

        public double? Max { get; internal set; }

        public Dictionary<byte, string> Enumerations { get; internal set; }
    }
}
