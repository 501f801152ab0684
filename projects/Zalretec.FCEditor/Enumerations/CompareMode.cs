using System;

namespace Zalretec.FCEditor.Enumerations
{
    /// <summary>
    /// Comparison operators for "If COMPARE GOTO/1" instruction.
    /// </summary>
    public enum CompareMode
    {
        /// <summary>
        /// if (Value_1 &lt; Value_2) then goto
        /// </summary>
        SmallerThan,
        /// <summary>
        /// if (Value_1 &lt;= Value_2) then goto
        /// </summary>
        SmallerOrEqual,
        /// <summary>
        /// if (Value_1 == Value_2) then goto
        /// </summary>
        Equal,
        /// <summary>
        /// if (Value_1 &gt;= Value_2) then goto
        /// </summary>
        GreaterOrEqual,
        /// <summary>
        /// if (Value_1 &gt; Value_2) then goto
        /// </summary>
        GreaterThan
    }
}
