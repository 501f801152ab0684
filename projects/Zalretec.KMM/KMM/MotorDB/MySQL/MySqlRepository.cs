/*
 * Generic MySQL reader that turns the rows of one table into entity objects by reflection. Parse
 * runs a command, creates a T for each row through its parameterless constructor and fills every
 * public property that carries a Column attribute via SetPropertyValue. SetPropertyValue picks a
 * reader call from the property type and the attribute's NotNull flag. GetAll and GetByID build
 * SELECT statements from the subclass's TableName and pass them to Parse. Each Parse call opens
 * the connection if it is closed and closes it when done.
 */
using Zalretec.Framework;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public abstract class MySqlRepository<T> : Repository<T> where T : Entities.Entity
    {
        /// <summary>
        /// The connection comes from the constructor. It is not opened here but on demand by Open,
        /// and it is closed again after each Parse.
        /// </summary>
        protected MySql.Data.MySqlClient.MySqlConnection _Connection = null;
        /// <summary>
        /// The name is inserted verbatim into every SELECT, so it must be a valid MySQL table
        /// identifier.
        /// </summary>
        public abstract string TableName { get; }


        public MySqlRepository(MySql.Data.MySqlClient.MySqlConnection connection)
        {
            _Connection = connection;
        }

        #region Hilfsfunktionen

        /// <summary>
        /// Reads a nullable column. A SQL NULL gives null, and so does any exception, such as a
        /// column name missing from the result set or a value the reader cannot convert. The
        /// following ...Save helpers use the same pattern for their types.
        /// </summary>
        protected static bool? GetBoolSave(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            bool? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (bool?)null : reader.GetBoolean(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static sbyte? GetSByteSave(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            sbyte? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (sbyte?)null : reader.GetSByte(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static byte? GetByteSave(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            byte? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (byte?)null : reader.GetByte(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static short? GetInt16Save(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            short? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (short?)null : reader.GetInt16(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static ushort? GetUInt16Save(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            ushort? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (ushort?)null : reader.GetUInt16(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static int? GetInt32Save(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            int? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (int?)null : reader.GetInt32(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static uint? GetUInt32Save(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            uint? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (uint?)null : reader.GetUInt32(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static float? GetFloatSave(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            float? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (float?)null : reader.GetFloat(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        protected static string GetStringSave(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            try
            {
                return reader.IsDBNull(reader.GetOrdinal(columnName)) ? null : reader.GetString(columnName);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        protected static System.DateTime? GetDateTimeSave(MySql.Data.MySqlClient.MySqlDataReader reader, string columnName)
        {
            System.DateTime? value = null;
            try
            {
                value = reader.IsDBNull(reader.GetOrdinal(columnName)) ? (System.DateTime?)null : reader.GetDateTime(columnName);
            }
            catch (System.Exception)
            {
                value = null;
            }
            return value;
        }

        /// <summary>
        /// Auslesen der Werte der Properties an einer DB-Zeile. 
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="entity"></param>
        /// <param name="property"></param>
        /// <exception cref="System.Exception">Gibt eine Exception, wenn der Typ der Property nicht definiert ist.</exception>
        protected static void SetPropertyValue(MySql.Data.MySqlClient.MySqlDataReader reader, T entity, PropertyInfo property)
        {
            // Takes the column name and NotNull flag from the property's Column attribute. Parse
            // passes only properties that carry one, so the cast result is not null there.
            ColumnAttribute columnAttribute = (ColumnAttribute)property.GetCustomAttribute(typeof(ColumnAttribute));

            // Where listed, each branch matches both the plain and the nullable form of a type. A
            // NotNull column is read directly, with no NULL check or exception handling, so a NULL
            // or missing column throws. Other columns go through the matching ...Save helper and
            // may yield null.
            if ((property.PropertyType == typeof(bool)) || (property.PropertyType == typeof(bool?)))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetBoolean(columnAttribute.ColumnName) : GetBoolSave(reader, columnAttribute.ColumnName));
            }
            else if ((property.PropertyType == typeof(byte)) || (property.PropertyType == typeof(byte?)))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetByte(columnAttribute.ColumnName) : GetByteSave(reader, columnAttribute.ColumnName));
            }
            else if ((property.PropertyType == typeof(ushort)) || (property.PropertyType == typeof(ushort?)))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetUInt16(columnAttribute.ColumnName) : GetUInt16Save(reader, columnAttribute.ColumnName));
            }
            else if ((property.PropertyType == typeof(int)) || (property.PropertyType == typeof(int?)))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetInt32(columnAttribute.ColumnName) : GetInt32Save(reader, columnAttribute.ColumnName));
            }
            else if ((property.PropertyType == typeof(uint)) || (property.PropertyType == typeof(uint?)))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetUInt32(columnAttribute.ColumnName) : GetUInt32Save(reader, columnAttribute.ColumnName));
            }
            else if (property.PropertyType == typeof(float))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetFloat(columnAttribute.ColumnName) : GetFloatSave(reader, columnAttribute.ColumnName));
            }
            else if (property.PropertyType == typeof(string))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetString(columnAttribute.ColumnName) : GetStringSave(reader, columnAttribute.ColumnName));
            }
            else if (property.PropertyType == typeof(System.DateTime))
            {
                property.SetValue(entity, columnAttribute.NotNull ? reader.GetDateTime(columnAttribute.ColumnName) : GetDateTimeSave(reader, columnAttribute.ColumnName));
            }
            else if (property.PropertyType == typeof(System.Version))
            {
                // A Version column is stored as an integer and unpacked by bit fields: bits 12 to
                // 15 give major, bits 8 to 11 minor and the low byte the build. For 0x0612 this
                // yields major 0, minor 6 and build 0x12 = 18. Bits above 15 are ignored, and a
                // null from the helper sets the property to null.
                int? version = columnAttribute.NotNull ? reader.GetInt32(columnAttribute.ColumnName) : GetInt32Save(reader, columnAttribute.ColumnName);
                property.SetValue(entity, version.HasValue ? new System.Version((version.Value >> 12) & 0xF, (version.Value >> 8) & 0xF, (byte)(version.Value & 0xFF)) : null);
            }
            else
            {
                // Thrown without a message for any property type not handled above, and it
                // propagates out of Parse.
                throw new System.Exception();
            }
        }
        #endregion

        protected void Open()
        {
            // Opens only from the Closed state, because opening an already open connection throws.
            if (_Connection.State == System.Data.ConnectionState.Closed)
            {
                _Connection.Open();
            }
        }

        protected void Close()
        {
            // Closes the shared connection regardless of who opened it, so a completed Parse
            // leaves it closed.
            _Connection.Close();
        }

        /// <summary>
        /// Senden eines SQL-Kommandos und umwandeln des Result-Sets in eine <see cref="IEnumerable{T}"/>.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected virtual IEnumerable<T> Parse(MySql.Data.MySqlClient.MySqlCommand cmd)
        {
            // Rows are collected in a list so the result is complete before the connection is
            // closed.
            List<T> list = new List<T>();

            Open();

            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    System.Type type = typeof(T);
                    // Requires a public parameterless constructor on T. The as-cast yields a T
                    // because the instance is created from typeof(T).
                    T entity = System.Activator.CreateInstance(type) as T;

                    // Recomputed for each row. GetProperties includes inherited properties such as
                    // ID and the article fields. Properties without a Column attribute keep their
                    // initial values.
                    IEnumerable<PropertyInfo> properties = from p in type.GetProperties() where p.GetCustomAttribute(typeof(ColumnAttribute)) != null select p;
                    foreach (PropertyInfo property in properties)
                    {
                        SetPropertyValue(reader, entity, property);
                    }
                    list.Add(entity);
                }
            }

            Close();

            return list;
        }

        public  Dictionary<int, T> GetAll()
        {
            MySql.Data.MySqlClient.MySqlCommand cmd = _Connection.CreateCommand();
            // Selects every column so that each mapped property finds its column by name. Columns
            // with no matching property are ignored.
            cmd.CommandText = "SELECT * FROM " + TableName;
            var entities = Parse(cmd);

            // Keys the result by ID. An empty table gives an empty dictionary, and a repeated ID
            // makes Dictionary.Add throw.
            Dictionary<int, T> dict = new Dictionary<int, T>();
            entities.ForEach(e => dict.Add(e.ID, e));
            return dict;
        }

        public override T GetByID(int id)
        {
            // Takes the key column name from the ID property's Column attribute instead of
            // assuming it. The integer id is formatted into the statement, and FirstOrDefault
            // returns null when no row matches.
            ColumnAttribute columnAttribute = (ColumnAttribute)typeof(T).GetProperty("ID").GetCustomAttribute(typeof(ColumnAttribute));
            MySql.Data.MySqlClient.MySqlCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {columnAttribute.ColumnName}={id}";
            return Parse(cmd).FirstOrDefault();
        }
    }
}
