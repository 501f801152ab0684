/*
 * Binds BootloadersEntity to the MySQL table named Bootloaders and leaves every query to the
 * generic MySqlRepository base.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;


namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlBootloadersRepository : MySqlRepository<BootloadersEntity>
    {
        public override string TableName { get { return "Bootloaders"; } }

        public MySqlBootloadersRepository(MySqlConnection connection) : base(connection) { }
    }
}
