using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading.Tasks;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
	public class TestRangeViewModel : BaseViewModel, IPageViewModel
	{
        #region Fields

        /// <summary>
        /// Upper bound on LogMessages; each entry past this drops the oldest, so the list keeps the
        /// latest 10000.
        /// </summary>
        private const int _MAX_NUM_OF_LOGS = 10000;

        /// <summary>
        /// Captures the dispatcher of the thread that constructs this view model; every change to
        /// LogMessages is marshalled onto it.
        /// </summary>
        private Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;
        private bool _IsLoggingActivated = false;
        private ICommand _GenerateGenericDeviceCommand;
        private ICommand _ClearLogsCommand;

        #endregion Fields

        #region Properties

        public ObservableCollection<DeviceTemplate> DeviceTemplatesCollection { get; }

        public ObservableCollection<VLog> LogMessages { get; private set; }

        public string GenericFirmwareArticleNumber { get; set; } = "0.0";

        public string GenericFirmwareVersion { get; set; } = "0.0.0";

        public string GenericHardwareArticleNumber { get; set; } = "0.0";

        public string GenericSystemArticleNumber { get; set; } = "0.0";

        public bool IsLoggingActivated
        {
            get { return _IsLoggingActivated; }
            set { SetProperty(ref _IsLoggingActivated, value); }
        }

        public ICommand GenerateGenericDeviceCommand
        {
            get
            {
                // The command is created on first access and then reused.
                return _GenerateGenericDeviceCommand ?? (
                    _GenerateGenericDeviceCommand = new RelayCommand(
                        obj =>
                        {
                            // generate new virtual device and send it to new device manger in core
                            Core.GenerateDevice(float.Parse(GenericFirmwareArticleNumber), Version.Parse(GenericFirmwareVersion), float.Parse(GenericHardwareArticleNumber), float.TryParse(GenericSystemArticleNumber, out float i) ? i : 0);
                        },
                        obj =>
                        {
                            // only allow actions if created device would be valid
                            return float.TryParse(GenericFirmwareArticleNumber, out float a) && a > 0f
                            && Version.TryParse(GenericFirmwareVersion, out Version b)
                            && float.TryParse(GenericHardwareArticleNumber, out float c) && c > 0f;
                        })
                    );
            }
        }

        public ICommand ClearLogsCommand
        {
            get
            {
                return _ClearLogsCommand ?? (
                    _ClearLogsCommand = new RelayCommand(
                        obj =>
                        {
                            // LogMessages is changed only on the captured dispatcher thread, also
                            // when the command fires from elsewhere.
                            _Dispatcher.Invoke(new Action(() => { LogMessages.Clear(); }));
                        })
                    );
            }
        }

        #endregion Properties

        #region Constructors

        internal TestRangeViewModel(ICore core) : base(core)
        {
            // subscribe even if Core exists
            // if activated or not needs to be checked in listener call
            Models.Mediator.Subscribe(Models.Enumerations.MediatorToken.StartDeviceTest, obj => StartTestDevice(obj as IVisualElement));

            // fill device templates
            DeviceTemplatesCollection = new ObservableCollection<DeviceTemplate>();
            // first entry
            DeviceTemplate template = new DeviceTemplate()
            {
                ArticleNumber = 190055,
                ArticleIndex = 0,
                Name = "Test",
            };
            // Fixed sample templates; each lists the versions offered for its article number.
            template.TaggedVersions.Add(new Version(0, 0, 0));
            template.TaggedVersions.Add(new Version(0, 1, 0));
            DeviceTemplatesCollection.Add(template);
            // second entry
            template = new DeviceTemplate()
            {
                ArticleNumber = 190085,
                ArticleIndex = 0,
                Name = "Test",
            };
            template.TaggedVersions.Add(new Version(0, 0, 1));
            template.TaggedVersions.Add(new Version(1, 1, 0));
            DeviceTemplatesCollection.Add(template);
        }

        public TestRangeViewModel() : this(null) { }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Appends a line to message for each failed step and leaves it unchanged on success. It
        /// blocks the calling thread for about 3 seconds when the drive can rotate. Null does
        /// nothing.
        /// </summary>
        private static void CheckRotateFunction(IVisualDriveSystem vDriveSystem, ref string message)
        {
            if(vDriveSystem != null)
            {
                // get position
                vDriveSystem.Update();
                if (double.IsNaN(vDriveSystem.CurrentPosition))
                {
                    message += "Rotate check -> Position not available!\n";
                    return;
                }

                // get rotation state
                if (!vDriveSystem.CanRotate)
                {
                    message += "Rotate check -> Drive unit can't rotate!\n";
                    return;
                }

                // rotate pos
                // save position
                double posBefore = vDriveSystem.CurrentPosition;
                // Checks direction only: after one second at 100 RPM the position must not be
                // lower. An unchanged position still passes.
                vDriveSystem.Rotate(100);
                // wait 1 second
                Task.Delay(1000).Wait();
                // get new position
                vDriveSystem.Update();
                // check difference
                if (vDriveSystem.CurrentPosition < posBefore)
                {
                    message += "Rotate check -> Failed to rotate with 100 RPM!\n";
                }

                // rotate neg
                // save position
                posBefore = vDriveSystem.CurrentPosition;
                vDriveSystem.Rotate(-100);
                // wait 1 second
                Task.Delay(1000).Wait();
                // get new position
                vDriveSystem.Update();
                // check difference
                if (vDriveSystem.CurrentPosition > posBefore)
                {
                    message += "Rotate check -> Failed to rotate with -100 RPM!\n";
                }

                // stop rotation
                vDriveSystem.Rotate(0);
                // wait 1 second
                Task.Delay(1000).Wait();
            }
        }

        /// <summary>
        /// Drives one full turn forward, then one turn back from wherever the first move ended. A
        /// move passes once it covers more than half the turn (180). Each move gets 1 s plus up to
        /// 10 polls of 200 ms, about 3 s at most.
        /// </summary>
        private static void CheckGoToPositionFunction(IVisualDriveSystem vDriveSystem, ref string message)
        {
            if (vDriveSystem != null)
            {
                // get position
                vDriveSystem.Update();
                if (double.IsNaN(vDriveSystem.CurrentPosition))
                {
                    message += "Go to position check -> Position not available!\n";
                    return;
                }

                // get goto state
                if (!vDriveSystem.CanGoToPosition)
                {
                    message += "Go to position check -> Drive unit can't go to position!\n";
                    return;
                }

                // goto ccw pos
                // save position
                double posBefore = vDriveSystem.CurrentPosition;
                // With posBefore 50 the target is 410, and the move passes once the position reads
                // above 230.
                vDriveSystem.GoToPosition((float)posBefore + 360);
                // wait 1 second for acceleration
                Task.Delay(1000).Wait();
                // observe
                for (int i = 0; i < 10; i++)
                {
                    Task.Delay(200).Wait();
                    vDriveSystem.Update();
                    // Stops polling early as soon as the half-turn mark is passed. The check below
                    // then reads the same position.
                    if (vDriveSystem.CurrentPosition > posBefore + 180)
                    {
                        break;
                    }
                }
                if (vDriveSystem.CurrentPosition < posBefore + 180)
                {
                    message += $"Go to position check -> Go from {posBefore} to {posBefore + 360} failed!\n";
                }

                // goto cw pos
                // save position
                posBefore = vDriveSystem.CurrentPosition;
                // Starts from the position reached after the forward move, not the original start.
                vDriveSystem.GoToPosition((float)posBefore - 360);
                // wait 1 second for acceleration
                Task.Delay(1000).Wait();
                // observe
                for (int i = 0; i < 10; i++)
                {
                    Task.Delay(200).Wait();
                    vDriveSystem.Update();
                    if (vDriveSystem.CurrentPosition < posBefore - 180)
                    {
                        break;
                    }
                }
                if (vDriveSystem.CurrentPosition > posBefore - 180)
                {
                    message += $"Go to position check -> Go from {posBefore} to {posBefore - 360} failed!\n";
                }
            }
        }

        /// <summary>
        /// Saves the current position as the new home and expects the position to read near zero
        /// afterwards.
        /// </summary>
        private static void CheckHomingFunction(IVisualDriveSystem vDriveSystem, ref string message)
        {
            if (vDriveSystem != null)
            {
                // get position
                vDriveSystem.Update();
                if (double.IsNaN(vDriveSystem.CurrentPosition))
                {
                    message += "Homing check -> Position not available!\n";
                    return;
                }

                // get homing state
                if (!vDriveSystem.CanHoming)
                {
                    message += "Homing check -> Drive unit can't do homing!\n";
                    return;
                }

                double posBefore = vDriveSystem.CurrentPosition;

                // move away if position is between -100 and 100
                if (-100 <= posBefore && posBefore <= 100)
                {
                    // start rotating right because often homing is on left side
                    vDriveSystem.Rotate(100);
                    // Rotates away from zero first. Otherwise an already near-zero position would
                    // pass the ±10 check even if saving had no effect.
                    Task.Delay(1000).Wait();
                    // stop rotation
                    vDriveSystem.Rotate(0);
                    // wait 200 ms
                    Task.Delay(200).Wait();
                    vDriveSystem.Update();
                }

                // set new home position
                vDriveSystem.SaveHomePosition();
                // Gives the device 200 ms to apply the new home before the position is read back.
                Task.Delay(200).Wait();
                vDriveSystem.Update();
                // new position has to be between -10 and 10
                if(vDriveSystem.CurrentPosition < -10 || 10 < vDriveSystem.CurrentPosition)
                {
                    message += "Save home position failed!";
                }
            }
        }

        /// <summary>
        /// Runs every check synchronously on the thread that raised the mediator message. It blocks
        /// that thread until all checks finish, several seconds for drive systems. A null element
        /// is ignored.
        /// </summary>
        private void StartTestDevice(IVisualElement vElement)
        {
            if (vElement != null)
            {
                // IsTesting stays true for the whole run and is reset before the result dialog is
                // shown.
                Models.Logger.Debug($"Start test {vElement.ProductName} [{vElement.IdentifierString}]");

                // deselect
                if (vElement.IsSelected)
                {
                    SelectedElement = null;
                }

                // set not comparible
                vElement.IsTesting = true;

                // message
                string message = string.Empty;

                // get specific type
                switch (vElement)
                {
                    case VSerialDriveSystem elem:
                        elem.IsSelected = false;
                        TestDevice(elem, ref message);
                        break;
                    case VSerialControllerBoard elem:
                        elem.IsSelected = false;
                        TestDevice(elem, ref message);
                        break;
                    case VCANOpenConverter elem:
                        elem.IsSelected = false;
                        TestDevice(elem, ref message);
                        break;
                    case VCANOpenDriveSystem elem:
                        elem.IsSelected = false;
                        TestDevice(elem, ref message);
                        break;
                    case VCANOpenControllerBoard elem:
                        elem.IsSelected = false;
                        TestDevice(elem, ref message);
                        break;
                    // Other element types get no checks. With message still empty they are
                    // reported as "Test passed".
                    default:
                        break;
                }

                // set end
                vElement.IsTesting = false;

                // present message
                string deviceName = $"{ vElement.ProductName}[{ vElement.IdentifierString}]";
                // Drive systems are titled with the drive unit product name instead of the
                // element's product name.
                if (vElement is IVisualDriveSystem dsElement)
                {
                    deviceName = $"{ dsElement.DriveUnitProductName}[{ dsElement.IdentifierString}]";
                }
                // An empty message means no check appended a failure line.
                if (string.IsNullOrEmpty(message))
                {
                    MyMessageBox.Show("Test passed", deviceName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    MyMessageBox.Show(message, deviceName, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        #region test devices 

        /// <summary>
        /// Special tests for each device type
        /// 
        /// Tests for control board.
        /// This method can be used to create
        /// new test methods and tests.
        /// </summary>
        /// <param name="device">The device you want to test</param>
        /// <param name="message">The error message</param>
        private static void TestDevice(VSerialControllerBoard device, ref string message)
        {
            // Only waits 3 seconds and adds nothing to message, so this device type is reported as
            // passed.
            Task.Delay(3000).Wait();
        }

        /// <summary>
        /// Special tests for each device type
        /// 
        /// Tests for serial drive unit.
        /// This method can be used to create
        /// new test methods and tests.
        /// </summary>
        /// <param name="device">The device you want to test</param>
        /// <param name="message">The error message</param>
        private static void TestDevice(VSerialDriveSystem device, ref string message)
        {
            // Each check appends its own failures and returns early only from itself, so a failed
            // rotate check does not skip the go-to or homing check.
            CheckRotateFunction(device, ref message);
            CheckGoToPositionFunction(device, ref message);
            CheckHomingFunction(device, ref message);
        }

        /// <summary>
        /// Special tests for each device type
        /// 
        /// Tests for CANopen converter.
        /// This method can be used to create
        /// new test methods and tests.
        /// </summary>
        /// <param name="device">The device you want to test</param>
        /// <param name="message">The error message</param>
        private static void TestDevice(VCANOpenConverter device, ref string message)
        {
            // Only waits 3 seconds and adds nothing to message, so this device type is reported as
            // passed.
            Task.Delay(3000).Wait();
        }

        /// <summary>
        /// Special tests for each device type
        /// 
        /// Tests for control board.
        /// This method can be used to create
        /// new test methods and tests.
        /// </summary>
        /// <param name="device">The device you want to test</param>
        /// <param name="message">The error message</param>
        private static void TestDevice(VCANOpenControllerBoard device, ref string message)
        {
            // Only waits 3 seconds and adds nothing to message, so this device type is reported as
            // passed.
            Task.Delay(3000).Wait();
        }

        /// <summary>
        /// Special tests for each device type
        /// 
        /// Tests for CANopen drive unit.
        /// This method can be used to create
        /// new test methods and tests.
        /// </summary>
        /// <param name="device">The device you want to test</param>
        /// <param name="message">The error message</param>
        private static void TestDevice(VCANOpenDriveSystem device, ref string message)
        {
            // Same sequence as the serial drive system, and each check reports independently.
            CheckRotateFunction(device, ref message);
            CheckGoToPositionFunction(device, ref message);
            CheckHomingFunction(device, ref message);
        }

        #endregion test devices

        #endregion Methods

        #region IPageViewModel methods

        public void Initialize()
        {

        }

        public void Activated()
        {
            if (LogMessages == null)
            {
                // LogMessages stays non-null after this, so the logger event is subscribed only on
                // the first activation. Later activations keep both the list and the handler.
                LogMessages = _Dispatcher.Invoke(() => { return LogMessages = new ObservableCollection<VLog>(); });
                Models.Logger.PublishLogsEvent += Logger_PublishLogsEvent;
            }
        }

        public void Deactivated()
        {

        }

        public void Closing()
        {

        }

        #endregion IPageViewModel methods

        private void Logger_PublishLogsEvent(object sender, LogEventArgs args)
        {
            // Log events that arrive while logging is off are dropped, not buffered for later.
            if (IsLoggingActivated)
            {
                _Dispatcher.Invoke(new Action(() =>
                {
                    lock (LogMessages)
                    {
                        LogMessages.Add(new VLog(args.Level, args.Message));
                        // Trims after each add, so Count never stays above _MAX_NUM_OF_LOGS. At
                        // 10001 entries the oldest goes and 10000 remain.
                        if (LogMessages.Count > _MAX_NUM_OF_LOGS)
                        {
                            LogMessages.RemoveAt(0);
                        }
                    }
                })
                );
            }
        }
    }
}
