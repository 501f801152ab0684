/*
 * Binds DatasetStatesEntity to the MySQL table named DatasetStates and leaves every query to the
 * generic MySqlRepository base.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;


namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlDatasetStatesRepository : MySqlRepository<DatasetStatesEntity>
    {
        public override string TableName { get { return "DatasetStates"; } }

        public MySqlDatasetStatesRepository(MySqlConnection connection) : base(connection) { }
    }
}
