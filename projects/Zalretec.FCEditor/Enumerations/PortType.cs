using System;
using System.Linq;

namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// Type of port in a node network.
    /// </summary>
    public enum PortType
    {
        /// <summary>
        /// Used for Branches and Jumps.
        /// </summary>
        Execution,
        /// <summary>
        /// Used for Integers and values derived from it.
        /// </summary>
        Integer,
        /// <summary>
        /// Used for Strings and values derived from it.
        /// </summary>
        String,
        /// <summary>
        /// Used for custom Enums.
        /// </summary>
        Enum,
        /// <summary>
        /// Used for logic expressions and values derived from it.
        /// </summary>
        Bool
    }
}
