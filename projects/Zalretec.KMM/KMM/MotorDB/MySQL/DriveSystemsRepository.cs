/*
 * Binds DriveSystemsEntity to the DriveSystems table and, through MySqlArticleRepository, gains
 * lookups by article number and index.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlDriveSystemsRepository : MySqlArticleRepository<DriveSystemsEntity>
    {
        public override string TableName { get { return "DriveSystems"; } }

        public MySqlDriveSystemsRepository(MySqlConnection connection) : base(connection) { }
    }
}
