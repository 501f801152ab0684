namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlUnitOfWork
    {
        internal   const string _USER_ID  = "<db-user>";
        internal   const string _USER_PW  = "<db-password>";
        internal   const string _DATABASE = "<db-name>";
        internal   const string _SERVER   = "motordb.example";

        public MySqlBootloadersRepository            BootloadersRepository            { get; }
        public MySqlControllerBoardsRepository       ControllerBoardsRepository       { get; }
        public MySqlDatasetStatesRepository          DatasetStatesRepository          { get; }
        public MySqlDriveSystemsRepository           DriveSystemsRepository           { get; }
        public MySqlFwFeaturesRepository             FwFeaturesRepository             { get; }
        public MySqlHwFwCompatibilitiesRepository    HwFwCompatibilitiesRepository    { get; }
        public MySqlSequenceSnippetsRepository       SequenceSnippetsRepository       { get; }
        public MySqlStepperMotorsRepository          StepperMotorsRepository          { get; }
        public MySqlCommunicationInterfacesRepository CommunicationInterfacesRepository { get; }
        public MySqlMotorDriversRepository           MotorDriversRepository           { get; }

        public event Zalretec.KM.Framework.Events.LogEventHandler LogEvent;


        public MySqlUnitOfWork()
        {
            MySql.Data.MySqlClient.MySqlConnectionStringBuilder builder = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder();
            builder.UserID = _USER_ID;
            builder.Password = _USER_PW;
            builder.Database = _DATABASE;
            builder.Server = _SERVER;
            MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(builder.ConnectionString);

            BootloadersRepository = new MySqlBootloadersRepository(connection);
            BootloadersRepository.LogEvent += Repository_LogEvent;
            ControllerBoardsRepository = new MySqlControllerBoardsRepository(connection);
            ControllerBoardsRepository.LogEvent += Repository_LogEvent;
            DatasetStatesRepository = new MySqlDatasetStatesRepository(connection);
            DatasetStatesRepository.LogEvent += Repository_LogEvent;
            DriveSystemsRepository = new MySqlDriveSystemsRepository(connection);
            DriveSystemsRepository.LogEvent += Repository_LogEvent;
            FwFeaturesRepository = new MySqlFwFeaturesRepository(connection);
            FwFeaturesRepository.LogEvent += Repository_LogEvent;
            HwFwCompatibilitiesRepository = new MySqlHwFwCompatibilitiesRepository(connection);
            HwFwCompatibilitiesRepository.LogEvent += Repository_LogEvent;
            SequenceSnippetsRepository = new MySqlSequenceSnippetsRepository(connection);
            SequenceSnippetsRepository.LogEvent += Repository_LogEvent;
            StepperMotorsRepository = new MySqlStepperMotorsRepository(connection);
            StepperMotorsRepository.LogEvent += Repository_LogEvent;
            CommunicationInterfacesRepository = new MySqlCommunicationInterfacesRepository(connection);
            CommunicationInterfacesRepository.LogEvent += Repository_LogEvent;
            MotorDriversRepository = new MySqlMotorDriversRepository(connection);
            MotorDriversRepository.LogEvent += Repository_LogEvent;
        }

        private void Repository_LogEvent(object sender, Zalretec.KM.Framework.Events.LogEventArgs args)
        {
            LogEvent?.Invoke(sender, args);
        }
    }
}
