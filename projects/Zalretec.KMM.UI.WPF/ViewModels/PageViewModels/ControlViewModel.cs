using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Xml.Serialization;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Properties;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
    /// <summary>
    /// Control page: moves the selected drive system (rotate, stop, go to position, set home, homing on stall or
    /// on an input) and sends the user's own commands to the selected device.
    /// </summary>
    public class ControlViewModel : BaseViewModel, IPageViewModel
    {
        #region Fields

        private float _RotationSpeed = 10f;
        private float _TargetPosition;
        private sbyte _HomingSpeed = 10;
        private ushort _HomingTimeout = 10000;
        private byte _HomingTorque = 50;
        private byte _HomingInput = 1;
        private HomingMode _HomingMode = HomingMode.SingleMoveOnFallingEdge;

        private string _UserCommandText = string.Empty;
        private int _UserCommandIndex;
        private int _UserCommandSubid;
        private int _UserCommandLength;
        private int _UserCommandValue;
        private bool _UserCommandIsSdoRead = true;
        private string _UserCommandNote = string.Empty;
        private string _UserCommandResponse = string.Empty;

        private ICommand _RotateCommand;
        private ICommand _StopCommand;
        private ICommand _GoToPositionCommand;
        private ICommand _SaveHomePositionCommand;
        private ICommand _HomingOnStallCommand;
        private ICommand _HomingOnInputCommand;
        private ICommand _AddUserCommandCommand;
        private ICommand _RemoveUserCommandCommand;
        private ICommand _SendUserCommandCommand;
        private ICommand _OpenHelpCommand;

        #endregion Fields

        #region Constructors

        internal ControlViewModel(ICore core) : base(core)
        {
            // The derived selection properties do not notify by themselves, so they are raised
            // here.
            Mediator.Subscribe(MediatorToken.SelectedElementChanged, obj => OnSelectedDeviceChanged());
        }

        public ControlViewModel() : this(null)
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The selected drive system, null if none or another kind of device is selected.
        /// </summary>
        public IVisualDriveSystem DriveSystem => SelectedElement as IVisualDriveSystem;

        public bool IsDriveSystemSelected => DriveSystem != null;

        public bool IsDeviceSelected => SelectedElement != null;

        /// <summary>
        /// Smallest target position (<see cref="Settings.PositionRangeDegree"/>).
        /// </summary>
        public float PositionMinimum => -(float)Settings.Default.PositionRangeDegree;

        /// <summary>
        /// Largest target position (<see cref="Settings.PositionRangeDegree"/>).
        /// </summary>
        public float PositionMaximum => Settings.Default.PositionRangeDegree;

        /// <summary>
        /// Speed for rotating [rpm], negative turns the other way.
        /// </summary>
        public float RotationSpeed { get => _RotationSpeed; set => SetProperty(ref _RotationSpeed, value); }

        /// <summary>
        /// Position to go to, in the unit of the drive (<see cref="IVisualDriveSystem.PositioningUnitString"/>).
        /// </summary>
        public float TargetPosition
        {
            get => _TargetPosition;
            // Clamped to ±PositionRangeDegree. With a range of 360, 400 is stored as 360 and -500
            // as -360. A value already stored is not clamped again when the setting changes.
            set => SetProperty(ref _TargetPosition, Math.Min(PositionMaximum, Math.Max(PositionMinimum, value)));
        }

        public sbyte HomingSpeed { get => _HomingSpeed; set => SetProperty(ref _HomingSpeed, value); }

        /// <summary>
        /// Homing timeout [ms].
        /// </summary>
        public ushort HomingTimeout { get => _HomingTimeout; set => SetProperty(ref _HomingTimeout, value); }

        /// <summary>
        /// Torque for homing on stall [%].
        /// </summary>
        public byte HomingTorque { get => _HomingTorque; set => SetProperty(ref _HomingTorque, Math.Min((byte)100, value)); }

        /// <summary>
        /// Digital input for homing on input.
        /// </summary>
        public byte HomingInput { get => _HomingInput; set => SetProperty(ref _HomingInput, value); }

        public HomingMode HomingMode { get => _HomingMode; set => SetProperty(ref _HomingMode, value); }

        /// <summary>
        /// Offers every HomingMode value, in declaration order.
        /// </summary>
        public IEnumerable<HomingMode> HomingModes => Enum.GetValues(typeof(HomingMode)).Cast<HomingMode>();

        /// <summary>
        /// The user's commands, kept in <see cref="Settings.UserCommandsCollection"/>.
        /// </summary>
        public ObservableCollection<UserCommand> UserCommands { get; } = new ObservableCollection<UserCommand>();

        /// <summary>
        /// Serial command of a new user command, e.g. "RI#0D".
        /// </summary>
        public string UserCommandText { get => _UserCommandText; set => SetProperty(ref _UserCommandText, value); }

        /// <summary>
        /// SDO index of a new CANopen user command.
        /// </summary>
        public int UserCommandIndex { get => _UserCommandIndex; set => SetProperty(ref _UserCommandIndex, value); }

        /// <summary>
        /// SDO sub-index of a new CANopen user command.
        /// </summary>
        public int UserCommandSubid { get => _UserCommandSubid; set => SetProperty(ref _UserCommandSubid, value); }

        /// <summary>
        /// Reply length of a serial command, or data size [bytes] of an SDO write.
        /// </summary>
        public int UserCommandLength { get => _UserCommandLength; set => SetProperty(ref _UserCommandLength, value); }

        /// <summary>
        /// Value written by a new SDO write command.
        /// </summary>
        public int UserCommandValue { get => _UserCommandValue; set => SetProperty(ref _UserCommandValue, value); }

        public bool UserCommandIsSdoRead { get => _UserCommandIsSdoRead; set => SetProperty(ref _UserCommandIsSdoRead, value); }

        public string UserCommandNote { get => _UserCommandNote; set => SetProperty(ref _UserCommandNote, value); }

        /// <summary>
        /// Reply to the last user command sent.
        /// </summary>
        public string UserCommandResponse { get => _UserCommandResponse; set => SetProperty(ref _UserCommandResponse, value); }

        /// <summary>
        /// True if the selected device is a CANopen node (user commands are SDO reads/writes).
        /// </summary>
        public bool IsCANopenDevice => SelectedElement is CANOpenDriver;

        #endregion Properties

        #region Commands

        /// <summary>
        /// Each command is built once and cached, so bindings keep the same instance. Execute uses
        /// DriveSystem without a null check and relies on CanExecute.
        /// </summary>
        public ICommand RotateCommand => _RotateCommand ?? (_RotateCommand = new RelayCommand(
            obj => Run("Rotate", () => DriveSystem.Rotate(RotationSpeed)),
            obj => DriveSystem?.CanRotate ?? false));

        /// <summary>
        /// Stopping is a rotation at speed 0, so it has the same enable rule as Rotate.
        /// </summary>
        public ICommand StopCommand => _StopCommand ?? (_StopCommand = new RelayCommand(
            obj => Run("Stop", () => DriveSystem.Rotate(0)),
            obj => DriveSystem?.CanRotate ?? false));

        public ICommand GoToPositionCommand => _GoToPositionCommand ?? (_GoToPositionCommand = new RelayCommand(
            obj => Run("GoToPosition", () => DriveSystem.GoToPosition(TargetPosition)),
            obj => DriveSystem?.CanGoToPosition ?? false));

        public ICommand SaveHomePositionCommand => _SaveHomePositionCommand ?? (_SaveHomePositionCommand = new RelayCommand(
            obj => Run("SaveHomePosition", () => DriveSystem.SaveHomePosition()),
            obj => DriveSystem?.CanHoming ?? false));

        public ICommand HomingOnStallCommand => _HomingOnStallCommand ?? (_HomingOnStallCommand = new RelayCommand(
            obj => Run("StartHomingOnStall", () => DriveSystem.StartHomingOnStall(HomingSpeed, HomingTimeout, HomingTorque)),
            obj => DriveSystem?.CanHoming ?? false));

        public ICommand HomingOnInputCommand => _HomingOnInputCommand ?? (_HomingOnInputCommand = new RelayCommand(
            obj => Run("StartHomingOnInput", () => DriveSystem.StartHomingOnInput(HomingSpeed, HomingTimeout, HomingInput, HomingMode)),
            obj => DriveSystem?.CanHoming ?? false));

        /// <summary>
        /// Adds a user command made of the UserCommand... fields, for the kind of the selected device.
        /// </summary>
        public ICommand AddUserCommandCommand => _AddUserCommandCommand ?? (_AddUserCommandCommand = new RelayCommand(
            obj =>
            {
                // A CANopen command keeps no serial text. A serial command is never an SDO read,
                // whatever the checkbox says. The command kind is taken from the device selected
                // now.
                UserCommands.Add(new UserCommand
                {
                    IsCANopenUserCommand = IsCANopenDevice,
                    IsSdoReadCommand = IsCANopenDevice && UserCommandIsSdoRead,
                    Command = IsCANopenDevice ? string.Empty : UserCommandText,
                    Index = UserCommandIndex,
                    Subid = UserCommandSubid,
                    Length = UserCommandLength,
                    Value = UserCommandValue,
                    Note = UserCommandNote,
                });
                // Stored on every change, so the setting follows the list even before Closing.
                StoreUserCommands();
            },
            obj => IsCANopenDevice || (IsDeviceSelected && !string.IsNullOrWhiteSpace(UserCommandText))));

        /// <summary>
        /// Removes the user command given as parameter.
        /// </summary>
        public ICommand RemoveUserCommandCommand => _RemoveUserCommandCommand ?? (_RemoveUserCommandCommand = new RelayCommand(
            obj =>
            {
                // Any parameter that is not a UserCommand is ignored.
                if (obj is UserCommand userCommand)
                {
                    UserCommands.Remove(userCommand);
                    StoreUserCommands();
                }
            }));

        /// <summary>
        /// Sends the user command given as parameter to the selected device and shows the reply.
        /// </summary>
        public ICommand SendUserCommandCommand => _SendUserCommandCommand ?? (_SendUserCommandCommand = new RelayCommand(
            obj =>
            {
                // Commands made for the other kind of device stay disabled (see the CanExecute
                // below).
                if (obj is UserCommand userCommand)
                {
                    // The assignment runs inside Run, so a send that throws leaves the previous
                    // reply on screen.
                    Run("SendUserCommand", () => UserCommandResponse = SendUserCommand(SelectedElement, userCommand));
                }
            },
            obj => obj is UserCommand userCommand && IsDeviceSelected && userCommand.IsCANopenUserCommand == IsCANopenDevice));

        /// <summary>
        /// Opens the help at the topic given as parameter (one of the KmmHelp.Help_4_3_... topics), else at the control page.
        /// </summary>
        public ICommand OpenHelpCommand => _OpenHelpCommand ?? (_OpenHelpCommand = new RelayCommand(
            obj => KmmHelp.ShowHelp(obj as string ?? KmmHelp.Help_4_3_Control)));

        #endregion Commands

        #region Methods

        /// <summary>
        /// Sends a user command: a serial command and its reply bytes, or an SDO read or write of a CANopen node.
        /// </summary>
        /// <returns>Text of the reply</returns>
        private static string SendUserCommand(IVisualElement device, UserCommand userCommand)
        {
            // Serializes all sends to the same device object, so a reply cannot mix with another
            // send's exchange. The device must not be null, because lock throws on null.
            // SendUserCommandCommand only enables with a device selected.
            lock (device)
            {
                // Both the command kind and the device type must match. A CANopen command on a
                // serial device, or the reverse, ends at the message below.
                if (userCommand.IsCANopenUserCommand && device is CANOpenDriver canOpenDriver)
                {
                    if (userCommand.IsSdoReadCommand)
                    {
                        // Index and Subid are cut to ushort and byte, so 0x16000 addresses 0x6000.
                        // A read of 0x6041.0 returning 567 shows "0x6041.0: 567 (0x237)".
                        uint value = canOpenDriver.ReadSDO((ushort)userCommand.Index, (byte)userCommand.Subid);
                        return string.Format("0x{0:X4}.{1}: {2} (0x{2:X})", userCommand.Index, userCommand.Subid, value);
                    }

                    // In the default unchecked context, a negative Value keeps its bits, so -1 is
                    // written as 0xFFFFFFFF. Length is the SDO data size in bytes.
                    canOpenDriver.WriteSDO((ushort)userCommand.Index, (byte)userCommand.Subid, (uint)userCommand.Value, (byte)userCommand.Length);
                    return string.Format("0x{0:X4}.{1} = {2} written", userCommand.Index, userCommand.Subid, userCommand.Value);
                }

                if (!userCommand.IsCANopenUserCommand && device is ISerialCommunicator serialCommunicator)
                {
                    List<byte> reply = serialCommunicator.Send(userCommand.Command, userCommand.Length);
                    // A null reply shows as an empty line. Bytes 0x0D, 0x41 show as "0D 41".
                    return string.Join(" ", (reply ?? new List<byte>()).Select(b => b.ToString("X2")));
                }

                return "Command not available for the selected device.";
            }
        }

        /// <summary>
        /// Runs a device action, logs and shows its failure.
        /// </summary>
        private static void Run(string name, Action action)
        {
            try
            {
                action();
            }
            catch (TimeoutException ex)
            {
                // Timeouts are logged as warnings, everything else as errors. Both are shown to
                // the user and not rethrown, so a failing action never leaves this method.
                Logger.Warning($"Timeout exception during \"{name}\".", ex);
                KmmMessenger.Show(ex);
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected exception during \"{name}\".", ex);
                KmmMessenger.Show(ex);
            }
        }

        private void LoadUserCommands()
        {
            // Cleared first so that calling this again does not duplicate the list.
            UserCommands.Clear();

            // An empty setting means no user commands.
            if (string.IsNullOrEmpty(Settings.Default.UserCommandsCollection))
            {
                return;
            }

            try
            {
                using (var reader = new StringReader(Settings.Default.UserCommandsCollection))
                {
                    // Deserialize completes before any item is added. A broken setting therefore
                    // leaves the list empty, not partly filled. XmlSerializer reports bad XML as
                    // InvalidOperationException.
                    foreach (var userCommand in (List<UserCommand>)new XmlSerializer(typeof(List<UserCommand>)).Deserialize(reader))
                    {
                        UserCommands.Add(userCommand);
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                Logger.Warning("Stored user commands could not be read.", ex);
            }
        }

        private void StoreUserCommands()
        {
            using (var writer = new StringWriter())
            {
                // Written as List<UserCommand>, the same type LoadUserCommands reads back.
                new XmlSerializer(typeof(List<UserCommand>)).Serialize(writer, UserCommands.ToList());
                Settings.Default.UserCommandsCollection = writer.ToString();
            }
        }

        private void OnSelectedDeviceChanged()
        {
            OnPropertyChanged(nameof(DriveSystem));
            OnPropertyChanged(nameof(IsDriveSystemSelected));
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(IsCANopenDevice));
            // Cleared so a reply from the former device is not shown for the new one.
            UserCommandResponse = string.Empty;
            // CanExecute depends on the selection, which WPF does not watch, so the commands are
            // asked again.
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion Methods

        #region IPageViewModel

        public void Initialize()
        {
            LoadUserCommands();
        }

        public void Activated()
        {
            // The position range comes from the settings, which may have changed while the page
            // was hidden.
            OnPropertyChanged(nameof(PositionMinimum));
            OnPropertyChanged(nameof(PositionMaximum));
            // The selection may have changed while the page was inactive.
            OnSelectedDeviceChanged();
        }

        public void Deactivated()
        {
        }

        public void Closing()
        {
            // Saves the list once more on close.
            StoreUserCommands();
        }

        #endregion IPageViewModel
    }
}
