/*
 * Binds MotorDriversEntity to the MySQL table named MotorDrivers and leaves every query to the
 * generic MySqlRepository base.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;


namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlMotorDriversRepository : MySqlRepository<MotorDriversEntity>
    {
        public override string TableName { get { return "MotorDrivers"; } }

        public MySqlMotorDriversRepository(MySqlConnection connection) : base(connection) { }
    }
}
