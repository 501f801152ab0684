/*
 * Common base for the entity repositories: each must look up an entity by integer ID, and each
 * exposes a LogEvent for subscribers.
 */
using Zalretec.KMM.MotorDB.Entities;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;


namespace Zalretec.KMM.MotorDB
{
    public abstract class Repository<T> where T : Entity
	{
        #region IRepository
        public abstract T GetByID(int id);
        #endregion IRepository


        #region LogEvent

        public event LogEventHandler LogEvent;

        #endregion
    }
}
