/*
 * Builds one MySQL connection from configurable settings and hands it to ten table repositories,
 * which therefore share the same connection object. Each repository's log events are relayed
 * through this object's own LogEvent. A caller can subscribe once and still sees the originating
 * repository as the sender.
 */
namespace Zalretec.KMM.MotorDB.MySQL
{
    public class MySqlUnitOfWork
    {
        /// <summary>
        /// Fallback values used when neither an environment variable nor an appSettings entry
        /// supplies the setting. They are internal, so other code in the assembly can read them.
        /// </summary>
        internal   const string _USER_ID  = "<db-user>";
        internal   const string _USER_PW  = "<db-password>";
        internal   const string _DATABASE = "<db-name>";
        internal   const string _SERVER   = "motordb.example";
        internal   const string _PORT     = "3306";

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

        /// <summary>
        /// Raised for every log event of the owned repositories, passing their sender and arguments
        /// through unchanged.
        /// </summary>
        public event Zalretec.KM.Framework.Events.LogEventHandler LogEvent;


        public MySqlUnitOfWork()
        {
            MySql.Data.MySqlClient.MySqlConnectionStringBuilder builder = new MySql.Data.MySqlClient.MySqlConnectionStringBuilder();
            builder.UserID = Setting("KMM_MOTORDB_USER", _USER_ID);
            builder.Password = Setting("KMM_MOTORDB_PASSWORD", _USER_PW);
            builder.Database = Setting("KMM_MOTORDB_DATABASE", _DATABASE);
            builder.Server = Setting("KMM_MOTORDB_SERVER", _SERVER);
            // The port setting must parse as an unsigned integer, otherwise uint.Parse throws and
            // the constructor fails.
            builder.Port = uint.Parse(Setting("KMM_MOTORDB_PORT", _PORT));
            // This single connection instance is passed to every repository below, so they all act
            // on the same connection object.
            MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(builder.ConnectionString);

            // Each repository is subscribed right after it is created, so its log events reach
            // LogEvent.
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

        /// <summary>
        /// Liefert eine Verbindungseinstellung: Umgebungsvariable, sonst gleichnamiger appSettings-Eintrag, sonst der Standardwert.
        /// </summary>
        private static string Setting(string name, string defaultValue)
        {
            // Environment variables take precedence over appSettings, which take precedence over
            // the default. For example, with KMM_MOTORDB_PORT unset and no appSettings entry of
            // that name, the port comes from _PORT.
            return System.Environment.GetEnvironmentVariable(name) ?? System.Configuration.ConfigurationManager.AppSettings[name] ?? defaultValue;
        }

        private void Repository_LogEvent(object sender, Zalretec.KM.Framework.Events.LogEventArgs args)
        {
            // The null-conditional call does nothing when no one has subscribed.
            LogEvent?.Invoke(sender, args);
        }
    }
}
