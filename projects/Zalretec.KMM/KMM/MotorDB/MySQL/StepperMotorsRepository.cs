/*
 * Binds StepperMotorsEntity to the StepperMotors table and, through MySqlArticleRepository, gains
 * lookups by article number and index.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data.Common;

using MySql.Data.MySqlClient;

namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlStepperMotorsRepository : MySqlArticleRepository<StepperMotorsEntity>
    {
        public override string TableName { get { return "StepperMotors"; } }

        public MySqlStepperMotorsRepository(MySqlConnection connection) : base(connection) { }
    }
}
