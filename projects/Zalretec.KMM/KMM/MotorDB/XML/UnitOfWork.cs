/*
 * Groups one XML repository per entity type under a single store path, giving callers one place to
 * save any entity and one LogEvent to listen to. The constructor points every repository at the
 * Repositories subfolder of the store path and forwards each repository's log events. StoreEntity
 * routes an entity to its repository by runtime type, and StoreEntityAsync runs that on a separate
 * task, reporting failures through LogEvent instead of throwing.
 */
using System;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KMM.MotorDB.Entities;
using System.IO.Ports;

using System.Threading.Tasks;

namespace Zalretec.KMM.MotorDB.XML
{
    public class XmlUnitOfWork
    {
        /// <summary>
        /// Each property is set in the constructor and holds the repository for one entity type.
        /// </summary>
        public XmlBootloadersRepository BootloadersRepository { get; }
        public XmlControllerBoardsRepository ControllerBoardsRepository { get; }
        public XmlDatasetStatesRepository DatasetStatesRepository { get; }
        public XmlDriveSystemsRepository DriveSystemsRepository { get; }
        public XmlFwFeaturesRepository FeaturesRepository { get; }
        public XmlSequenceSnippetsRepository SequenceSnippetsRepository { get; }
        public XmlHwFwCompatibilitiesRepository HwFwCompatibilitiesRepository { get; }
        public XmlStepperMotorsRepository StepperMotorsRepository { get; }
        public XmlCommunicationInterfacesRepository CommunicationInterfacesRepository { get; }
        public XmlMotorDriversRepository MotorDriversRepository { get; }

        #region LogEvent

        public event LogEventHandler LogEvent;


        #endregion

        /// <summary>
        /// All repositories share one directory without colliding, because each writes a file named
        /// after its own class.
        /// </summary>
        public XmlUnitOfWork(string storePath)
        {
            BootloadersRepository = new XmlBootloadersRepository(System.IO.Path.Combine(storePath, "Repositories"));
            // This subscription forwards the repository's log messages through Repository_LogEvent
            // to this object's LogEvent.
            BootloadersRepository.LogEvent += Repository_LogEvent;

            ControllerBoardsRepository = new XmlControllerBoardsRepository(System.IO.Path.Combine(storePath, "Repositories"));
            ControllerBoardsRepository.LogEvent += Repository_LogEvent;

            DatasetStatesRepository = new XmlDatasetStatesRepository(System.IO.Path.Combine(storePath, "Repositories"));
            DatasetStatesRepository.LogEvent += Repository_LogEvent;

            DriveSystemsRepository = new XmlDriveSystemsRepository(System.IO.Path.Combine(storePath, "Repositories"));
            DriveSystemsRepository.LogEvent += Repository_LogEvent;

            DriveSystemsRepository = new XmlDriveSystemsRepository(System.IO.Path.Combine(storePath, "Repositories"));
            DriveSystemsRepository.LogEvent += Repository_LogEvent;

            FeaturesRepository = new XmlFwFeaturesRepository(System.IO.Path.Combine(storePath, "Repositories"));
            FeaturesRepository.LogEvent += Repository_LogEvent;

            SequenceSnippetsRepository = new XmlSequenceSnippetsRepository(System.IO.Path.Combine(storePath, "Repositories"));
            SequenceSnippetsRepository.LogEvent += Repository_LogEvent;

            HwFwCompatibilitiesRepository = new XmlHwFwCompatibilitiesRepository(System.IO.Path.Combine(storePath, "Repositories"));
            HwFwCompatibilitiesRepository.LogEvent += Repository_LogEvent;

            StepperMotorsRepository = new XmlStepperMotorsRepository(System.IO.Path.Combine(storePath, "Repositories"));
            StepperMotorsRepository.LogEvent += Repository_LogEvent;

            CommunicationInterfacesRepository = new XmlCommunicationInterfacesRepository(System.IO.Path.Combine(storePath, "Repositories"));
            CommunicationInterfacesRepository.LogEvent += Repository_LogEvent;

            MotorDriversRepository = new XmlMotorDriversRepository(System.IO.Path.Combine(storePath, "Repositories"));
            MotorDriversRepository.LogEvent += Repository_LogEvent;
        }


        /// <summary>
        /// Dispatches on the runtime type; a null entity, or an entity whose type has no case,
        /// matches nothing and is silently not stored.
        /// </summary>
        public void StoreEntity(Entity entity)
        {
            switch (entity)
            {
                case BootloadersEntity element: BootloadersRepository.Store(element); break;
                case ControllerBoardsEntity element: ControllerBoardsRepository.Store(element); break;
                case DatasetStatesEntity element: DatasetStatesRepository.Store(element); break;
                case DriveSystemsEntity element: DriveSystemsRepository.Store(element); break;
                case FwFeaturesEntity element: FeaturesRepository.Store(element); break;
                case HwFwCompatibilitiesEntity element: HwFwCompatibilitiesRepository.Store(element); break;
                case StepperMotorsEntity element: StepperMotorsRepository.Store(element); break;
                case CommunicationInterfacesEntity element: CommunicationInterfacesRepository.Store(element); break;
                case MotorDriversEntity element: MotorDriversRepository.Store(element); break;
                case SequenceSnippetsEntity element: SequenceSnippetsRepository.Store(element); break;
            }
        }

        public async Task StoreEntityAsync(Entity entity)
        {
            // The store runs as a separate task; the XML repositories lock on themselves, so
            // concurrent stores to one repository object run one after another.
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    StoreEntity(entity);                        
                }
                catch (Exception exception)
                {
                    // The exception is only reported as an Error log event, so the awaited task
                    // completes normally even when storing failed. With no LogEvent subscriber the
                    // failure goes unseen.
                    LogEvent?.Invoke(this, new LogEventArgs(LogLevel.Error, string.Format("Can't store entity of type {0}!", entity.GetType()), exception));
                }
            } );
        }

        /// <summary>
        /// Passes the original sender on, so subscribers can tell which repository raised the
        /// message.
        /// </summary>
        private void Repository_LogEvent(object sender, LogEventArgs args)
        {
            LogEvent?.Invoke(sender, args);
        }
    }
}
