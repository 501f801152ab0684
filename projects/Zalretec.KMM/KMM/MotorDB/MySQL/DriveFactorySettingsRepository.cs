/*
 * Reads one settings value at a time from the DriveFactorySettings table. GetByIdAndColumn selects
 * the row with the given ID and passes the caller's column name to Parse, which fills only ID and
 * Value of a new entity. GetColumnName maps an entity property to its database column, so it can
 * supply that column name.
 */
using MySql.Data.MySqlClient;

using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;
using System.Reflection;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlDriveFactorySettingsRepository : MySqlRepository<DriveFactorySettingsEntity>
    {
        public override string TableName { get { return "DriveFactorySettings"; } }

        public MySqlDriveFactorySettingsRepository(MySqlConnection connection) : base(connection) { }

        protected DriveFactorySettingsEntity Parse(MySqlCommand cmd, string column)
        {
            DriveFactorySettingsEntity entity = null;
            ColumnAttribute attribute;
            Open();

            using (var reader = cmd.ExecuteReader())
            {
                // Only the first row is read; when there are no rows the method returns null.
                if (reader.Read())
                {
                    entity = new DriveFactorySettingsEntity();
                    attribute = (ColumnAttribute)entity.GetType().GetProperty("ID").GetCustomAttribute(typeof(ColumnAttribute));
                    entity.ID = reader.GetInt32(attribute.ColumnName);
                    // Value is read from the caller-named column as an unsigned 32-bit number, and
                    // a SQL NULL becomes a null Value.
                    entity.Value = reader.IsDBNull(reader.GetOrdinal(column)) ? null : (uint?)reader.GetUInt32(column);
                }
            }

            Close();

            return entity;
        }

        public DriveFactorySettingsEntity GetByIdAndColumn(int factorySettingsID, string column)
        {
            MySqlCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE ID={factorySettingsID}";

            return Parse(cmd, column);
        }

        public string GetColumnName(string nameOfEnityProperty)
        {
            return ((ColumnAttribute)typeof(DriveFactorySettingsEntity).GetProperty(nameOfEnityProperty).GetCustomAttribute(typeof(ColumnAttribute))).ColumnName;
        }

    }
}
