using System;

namespace Zalretec.KMM.MotorDB
{
    /// <summary>
    /// Maps an entity property to a column of the motor database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        #region Properties

        /// <summary>
        /// Name of the column in the database table.
        /// </summary>
        public string ColumnName { get; }

        /// <summary>
        /// True if the column never holds NULL.
        /// </summary>
        public bool NotNull { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Both the column name and the null rule must be given. The attribute applies only to
        /// properties, once per property.
        /// </summary>
        public ColumnAttribute(string columnName, bool notNull)
        {
            ColumnName = columnName;
            NotNull = notNull;
        }

        #endregion
    }
}
