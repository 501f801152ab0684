/*
 * Binds CommunicationInterfacesEntity to the MySQL table named CommunicationInterfaces; it adds no
 * queries of its own, so all reads go through the generic MySqlRepository base.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;


namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlCommunicationInterfacesRepository : MySqlRepository<CommunicationInterfacesEntity>
    {
        public override string TableName { get { return "CommunicationInterfaces"; } }

        public MySqlCommunicationInterfacesRepository(MySqlConnection connection) : base(connection) { }
    }
}
