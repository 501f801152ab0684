/*
 * Looks up one compatibility row by two column-value pairs. The column names go into the SQL text
 * exactly as given, so they must be actual column names of HwFwCompatibilities. The first matching
 * row is returned, or null when none matches.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;
using System.Linq;

using MySql.Data.MySqlClient;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlHwFwCompatibilitiesRepository : MySqlRepository<HwFwCompatibilitiesEntity>
    {
        public override string TableName { get { return "HwFwCompatibilities"; } }

        public MySqlHwFwCompatibilitiesRepository(MySqlConnection connection) : base(connection) { }

        public HwFwCompatibilitiesEntity GetBy2ColumnAnd2Value(string columnName, int val, string columnName2, int val2)
        {
            MySqlCommand cmd = _Connection.CreateCommand();
            cmd.CommandText = $"SELECT * FROM {TableName} WHERE {columnName}={val} AND {columnName2}={val2}";

            return Parse(cmd).FirstOrDefault();
        }
    }
}
