/*
 * Keeps the tree of connected devices that the UI shows. Devices found by the core arrive through
 * NewDeviceEvent, are wrapped in visual elements and added to DevicesCollection on the dispatcher
 * thread, and CANopen converters are then searched for the devices on their bus. Three one-shot
 * timers drive the background work: one refreshes the selected element, one pings the other
 * elements, and one asks the mediator for a new device search. Failed updates and pings become
 * DisconnectDevice notifications, which remove the element or, for a bus device, reset its
 * converter and search again. Most code that reads or changes DevicesCollection locks on the
 * collection itself, and Initialize must run after construction to start the first search and the
 * timers.
 */
using Zalretec.Framework;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Zalretec.KMM.UI.WPF.ViewModels
{
    public class DevicesTreeViewModel : BaseViewModel, IPageViewModel
    {
        /// <summary>
        /// Number of failed updates in a row that the selected element may have before it is
        /// reported for disconnection. With 3, the counter goes 1, 2, 3 on the first three misses,
        /// and the fourth miss in a row sends the notification.
        /// </summary>
        private const byte _UPDATE_MISSED_EDGE = 3;
        /// <summary>
        /// Dispatcher of the thread that constructs the view model. Timer callbacks and background
        /// tasks use it to change the collection and UI-bound state on that thread.
        /// </summary>
        private readonly Dispatcher _Dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// This timer and the two below are created with AutoReset false, so each fires once per
        /// Start and its Elapsed handler decides whether to start it again.
        /// </summary>
        private Timer _UpdateTimer;
        private Timer _PingTimer;
        private Timer _SearchNewDevicesTimer;
        /// <summary>
        /// Counts the selected element's failed updates in a row. It resets to zero on a successful
        /// update or once the disconnect notification is sent.
        /// </summary>
        private byte _UpdateMissedCounter;
        private ICommand _SearchDevicesCommand;

        /// <summary>
        /// Each pair below turns one visibility setting into two values: Visible where the property
        /// belongs (identifier line or selected-device view) and Collapsed otherwise.
        /// UpdateViewModel raises change notifications for all of them.
        /// </summary>
        public Visibility ArticleNumberIdentifierVisibility => Settings.Default.ArticleNumberVisibility == PropertyVisibility.Identifier ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ArticleNumberSelectedVisibility => Settings.Default.ArticleNumberVisibility == PropertyVisibility.SelectedDevice ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SerialNumberIdentifierVisibility => Settings.Default.SerialNumberVisibility == PropertyVisibility.Identifier ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SerialNumberSelectedDeviceVisibility => Settings.Default.SerialNumberVisibility == PropertyVisibility.SelectedDevice ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SequenceHeaderIdentifierVisibility => Settings.Default.SequenceHeaderVisibility == PropertyVisibility.Identifier ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SequenceHeaderSelectedDeviceVisibility => Settings.Default.SequenceHeaderVisibility == PropertyVisibility.SelectedDevice ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SequenceMemoryUsageIdentifierVisibility => Settings.Default.SequenceMemoryUsageVisibility == PropertyVisibility.Identifier ? Visibility.Visible : Visibility.Collapsed;
        public Visibility SequenceMemoryUsageSelectedDeviceVisibility => Settings.Default.SequenceMemoryUsageVisibility == PropertyVisibility.SelectedDevice ? Visibility.Visible : Visibility.Collapsed;
        public Visibility DigitalInputsSelectedVisibility => Settings.Default.DigitalInputsVisibility == PropertyVisibility.SelectedDevice ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Holds only the top-level elements; devices behind a CANopen converter live in that
        /// converter's BusDevices. The collection also serves as the lock object for device work.
        /// </summary>
        public ObservableCollection<IVisualElement> DevicesCollection { get; } = new ObservableCollection<IVisualElement>();

        /// <summary>
        /// Created on first access. The task only marshals SearchNewDevices back onto the
        /// dispatcher, so the command returns at once and the search itself then runs its own
        /// background task.
        /// </summary>
        public ICommand SearchDevicesCommand => _SearchDevicesCommand ??= new RelayCommand(obj =>
                                                {
                                                    Task.Factory.StartNew(() =>
                                                        {
                                                            _Dispatcher.Invoke(() =>
                                                            {
                                                                SearchNewDevices();
                                                            });
                                                        });
                                                });


        /// <summary>
        /// Wires the core event and mediator handlers and builds the timers, but starts none of
        /// them; Initialize does that.
        /// </summary>
        internal DevicesTreeViewModel(ICore core)
            : base(core)
        {
            Core.NewDeviceEvent += Core_NewDeviceEvent;

            // Admin functions are shown for AppMode.Admin and for any mode whose value is ordered
            // above it.
            Mediator.Subscribe(MediatorToken.AppModeChanged, (obj) => DevicesCollection.ForEach((d) => d.ShowAdminFunctions = (AppMode)obj >= AppMode.Admin));
            // The search runs on the dispatcher thread because SearchNewDevices creates a window
            // owned by the main window.
            Mediator.Subscribe(MediatorToken.SearchNewDevices, (obj) => _Dispatcher.Invoke(() => SearchNewDevices()));
            // Elements are matched by serial number, not by reference, so any element describing
            // the same device can be passed.
            Mediator.Subscribe(MediatorToken.DisconnectDevice, (obj) =>
            {
                if (obj is IVisualElement element)
                {
                    lock (DevicesCollection)
                    {
                        // A top-level match is deselected before it is disposed, so the selection
                        // never points at a disposed element. Removal happens on the dispatcher
                        // thread.
                        var reference = DevicesCollection.FirstOrDefault((device) => device.SerialNumber == element.SerialNumber);
                        if (reference != null)
                        {
                            _Dispatcher.Invoke(() =>
                            {
                                if (reference.IsSelected)
                                {
                                    SelectedElement = null;
                                }
                                reference.Dispose();
                                DevicesCollection.Remove(reference);
                            });
                        }

                        // A matching bus device is not removed on its own. The update timer is
                        // paused, and the whole converter is reset and disconnected with fixed
                        // waits of 100 ms and 500 ms between the steps. A new search then rebuilds
                        // the tree. These waits block the calling thread while the collection lock
                        // is held.
                        foreach (var device in DevicesCollection)
                        {
                            if (device is VCANOpenConverter converter)
                            {
                                var busDevice = converter.BusDevices.FirstOrDefault((cdev) => cdev.SerialNumber == element.SerialNumber);
                                if (busDevice != null)
                                {
                                    if (busDevice.IsSelected)
                                    {
                                        SelectedElement = null;
                                    }

                                    StopUpdateTimers();
                                    converter.Reset();
                                    Task.Delay(100).Wait();
                                    converter.DisconnectCommand.Execute(null);
                                    Task.Delay(500).Wait();
                                    Mediator.Notify(MediatorToken.SearchNewDevices, null);
                                    StartUpdateTimers();
                                }
                            }
                        }
                    }
                }
            });

            Mediator.Subscribe(MediatorToken.ResetConverter, (_) => ResetConverter());

            Mediator.Subscribe(MediatorToken.PropertyVisibilityChanged, (_) => UpdateViewModel());

            // The interval is read again from the settings before each start, so a changed value
            // takes effect when the timer is re-enabled.
            Mediator.Subscribe(MediatorToken.UpdateTimerEnableChanged, (obj) => 
            {
                if (obj is bool b)
                {
                    if (b)
                    {
                        _UpdateTimer.Interval = Settings.Default.UpdateTimerIntervalMs;
                        _UpdateTimer.Start();
                    }else
                        _UpdateTimer.Stop();
                }
            });

            Mediator.Subscribe(MediatorToken.PingTimerEnableChanged, (obj) =>
            {
                if (obj is bool b)
                {
                    if (b)
                    {
                        _PingTimer.Interval = Settings.Default.PingTimerIntervalMs;
                        _PingTimer.Start();
                    }
                    else
                        _PingTimer.Stop();
                }
            });

            Mediator.Subscribe(MediatorToken.SearchNewDevicesTimerEnableChanged, (obj) =>
            {
                if (obj is bool b)
                {
                    if (b)
                    {
                        _SearchNewDevicesTimer.Interval = Settings.Default.SearchNewDevicesTimerIntervalMs;
                        _SearchNewDevicesTimer.Start();
                    }
                    else
                        _SearchNewDevicesTimer.Stop();
                }
            });

            _UpdateTimer = new Timer(Settings.Default.UpdateTimerIntervalMs) { AutoReset = false };
            // Runs on a thread-pool thread. The timer is started again only after the update
            // finishes, so runs never overlap and each interval counts from the end of the
            // previous run. Turning the setting off lets the timer lapse after its current run.
            _UpdateTimer.Elapsed += (object? sender, System.Timers.ElapsedEventArgs args) =>
            {
                if (DevicesCollection.Count > 0 && SelectedElement != null && Settings.Default.UpdateTimerEnabled)
                {
                    UpdateSelectedDevice();
                }

                _UpdateTimer.Interval = Settings.Default.UpdateTimerIntervalMs;
                if (Settings.Default.UpdateTimerEnabled)
                {
                    _UpdateTimer.Start();
                }
                else
                    _UpdateTimer.Stop();
            };

            _PingTimer = new Timer(Settings.Default.PingTimerIntervalMs) { AutoReset = false };
            // Same re-arming pattern as the update timer; the ping work is skipped while the tree
            // is empty.
            _PingTimer.Elapsed += (object? sender, System.Timers.ElapsedEventArgs args) =>
            {
                if (DevicesCollection.Count > 0)
                {
                    PingDevices();
                }

                _PingTimer.Interval = Settings.Default.PingTimerIntervalMs;
                if (Settings.Default.PingTimerEnabled)
                {
                    _PingTimer.Start();
                }
                else
                    _PingTimer.Stop();
            };

            _SearchNewDevicesTimer = new Timer(Settings.Default.SearchNewDevicesTimerIntervalMs) { AutoReset = false };
            _SearchNewDevicesTimer.Elapsed += (object? sender, System.Timers.ElapsedEventArgs args) =>
            {
                // Only sends a notification; the SearchNewDevices subscription in this constructor
                // moves the actual search onto the dispatcher.
                Mediator.Notify(MediatorToken.SearchNewDevices, null);

                _SearchNewDevicesTimer.Interval = Settings.Default.SearchNewDevicesTimerIntervalMs;
                if (Settings.Default.SearchNewDevicesTimerEnabled)
                {
                    _SearchNewDevicesTimer.Start();
                }
                else
                    _SearchNewDevicesTimer.Stop();
            };
        }

        /// <summary>
        /// Chains to the internal constructor with a null core.
        /// </summary>
        public DevicesTreeViewModel()
            : this(null)
        {
        }

        /// <summary>
        /// Makes bindings re-read the collection and every visibility property after the visibility
        /// settings change.
        /// </summary>
        private void UpdateViewModel()
        {
            OnPropertyChanged(nameof(DevicesCollection));
            OnPropertyChanged(nameof(ArticleNumberIdentifierVisibility));
            OnPropertyChanged(nameof(ArticleNumberSelectedVisibility));
            OnPropertyChanged(nameof(SerialNumberIdentifierVisibility));
            OnPropertyChanged(nameof(SerialNumberSelectedDeviceVisibility));
            OnPropertyChanged(nameof(SequenceHeaderIdentifierVisibility));
            OnPropertyChanged(nameof(SequenceHeaderSelectedDeviceVisibility));
            OnPropertyChanged(nameof(SequenceMemoryUsageIdentifierVisibility));
            OnPropertyChanged(nameof(SequenceMemoryUsageSelectedDeviceVisibility));
            OnPropertyChanged(nameof(DigitalInputsSelectedVisibility));
        }

        /// <summary>
        /// Called from the update timer thread. Locks the selected element first, then the
        /// collection. An Update that returns false is turned into an exception, so a false result
        /// and a thrown error both count as the same kind of miss in one catch block.
        /// </summary>
        private void UpdateSelectedDevice()
        {
            if (SelectedElement != null)
            {
                lock (SelectedElement)
                {
                    lock (DevicesCollection)
                    {
                        Logger.Debug($"Update {SelectedElement}");
                        try
                        {
                            if (SelectedElement.Update())
                            {
                                _UpdateMissedCounter = 0;
                                Mediator.Notify(MediatorToken.SelectedDeviceUpdated, null);
                            }
                            else
                            {
                                throw new ApplicationException();
                            }
                        }
                        catch (Exception)
                        {
                            if (_UpdateMissedCounter >= _UPDATE_MISSED_EDGE)
                            {
                                // The DisconnectDevice handler takes the collection lock again on
                                // this same thread. C# locks are reentrant for the owning thread,
                                // so this call does not block on the lock already held here.
                                Mediator.Notify(MediatorToken.DisconnectDevice, SelectedElement);
                                _UpdateMissedCounter = 0;
                            }
                            else
                            {
                                _UpdateMissedCounter++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pings every top-level element that is neither selected nor testing; the selected element
        /// is covered by the update timer instead. Failures are collected first and reported after
        /// the loop, because the disconnect handler removes items from the collection, and removing
        /// items while it is being enumerated would throw.
        /// </summary>
        private void PingDevices()
        {
            // Builds a single debug line from "Ping" followed by each identifier and " & ".
            var str = "Ping";
            lock (DevicesCollection)
            {
                var failedDevices = new List<IVisualElement>();
                foreach (var device in DevicesCollection.Where((d) => !d.IsSelected && !d.IsTesting))
                {
                    if (device.IsSelected != true)
                    {
                        str += device.IdentifierString + " & ";
                        if (!device.Ping())
                        {
                            failedDevices.Add(device);
                        }
                    }
                }

                foreach (var failedDevice in failedDevices)
                {
                    Mediator.Notify(MediatorToken.DisconnectDevice, failedDevice);
                }
            }

            // Cuts the last two characters off the trailing " & ". Two identifiers A and B give
            // "PingA & B " with a trailing space. If nothing was pinged, the text stays "Ping".
            Logger.Debug(str.Length > "Ping".Length ? str.Substring(0, str.Length - 2) : str);
        }

        /// <summary>
        /// Asks the converter for newly found devices and lets the core complete each one. Drive
        /// systems and controller boards are wrapped in their visual types and added to BusDevices
        /// on the dispatcher, and the info of every bus device is refreshed after each addition.
        /// Any other device type is logged and thrown, which ends the loop. UnknownDeviceException
        /// shows a message box, and other exceptions propagate to the caller. Whenever a device is
        /// found, the converter must be a VCANOpenConverter or the cast throws.
        /// </summary>
        private void SearchBusDevices(IVisualConverter converter)
        {
            Logger.Debug($"Search bus devices on {converter}.");
            try
            {
                converter.GetNewDevices().ForEach((device) =>
                {
                    device = Core.CompleteDevice(device);
                    if (device is CANOpenDriveSystem cDS)
                    {
                        _Dispatcher.Invoke(() => converter.BusDevices.Add(new VCANOpenDriveSystem(cDS)));
                        UpdateBusDeviceInfos((VCANOpenConverter)converter);
                    }
                    else if (device is ExtendedCANOpenControllerBoard cCB)
                    {
                        _Dispatcher.Invoke(() => converter.BusDevices.Add(new VCANOpenControllerBoard(cCB)));
                        UpdateBusDeviceInfos((VCANOpenConverter)converter);
                    }
                    else
                    {
                        var ex = new ApplicationException($"Unknown device type {device.GetType()}");
                        Logger.Fatal($"Unknown device type for {device.GetType()}.", ex);
                        throw ex;
                    }
                });
            }
            catch (UnknownDeviceException)
            {
                MyMessageBox.Show("Unknown device found over CANopen converter\nOR device not powered anymore\nOR different bitrates set.\n\nReset converter or change bitrate and try again", "Unknown Device", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Shows a dot animation window and runs the search on a thread-pool thread so the
        /// dispatcher stays free. A failed search is only logged, and the window is stopped in
        /// finally whether the search succeeds or fails.
        /// </summary>
        private async void SearchNewDevices()
        {
            var window = new DotAnimationWindow(Application.Current.MainWindow);
            window.ShowAndWaitForCloseAsync("Searching for devices");

            await Task.Run(async () =>
            {
                try
                {
                    ActualSearchingDevices();
                }
                catch (Exception ex)
                {
                    Logger.Fatal("Device search failed.", ex);
                }
                finally
                {
                    await window.StopAsync();
                }
            });
        }

        private void ActualSearchingDevices()
        {
            lock (DevicesCollection)
            {
                // Hands the core the identifiers of the elements already in the tree as a set;
                // Initialize passes null for the first search. After that, every converter that is
                // not testing is searched for bus devices, all under the collection lock.
                Core.SearchDevicesSync(DevicesCollection.Select((com) => com.Identifier).ToHashSet());
                DevicesCollection.OfType<IVisualConverter>().Where((c) => !c.IsTesting).ForEach((converter) => SearchBusDevices(converter));
            }
        }

        /// <summary>
        /// Runs under the collection lock. For each converter that is not testing, it resets the
        /// converter, waits 100 ms, restores backward compatibility and then searches its bus
        /// again.
        /// </summary>
        private void ResetConverter()
        {
            lock (DevicesCollection)
            {
                Logger.Debug($"Reset all converters...");
                DevicesCollection.OfType<IVisualConverter>().Where((c) => !c.IsTesting).ForEach((converter) =>
                {
                    converter.Reset();
                    Task.Delay(100).Wait();
                    converter.SetBackwardCompatibility();
                    SearchBusDevices(converter);
                });
            }
        }

        /// <summary>
        /// This method and the empty hooks below belong to the page interface. This view model does
        /// its setup in the constructor and Initialize instead.
        /// </summary>
        public void Rendered()
        {
        }

        /// <summary>
        /// Wraps each new device by its concrete type. Known devices are read before the wrapper is
        /// added, while unknown ones are added unread and flagged only through their status string.
        /// Devices of any other type, and null, are ignored.
        /// </summary>
        private void Core_NewDeviceEvent(object? sender, Zalretec.KM.Framework.Interfaces.Devices.Serial.ISerialCommunicator? device)
        {
            if (device == null)
            {
                return;
            }

            lock (DevicesCollection)
            {
                if (device is SerialDriveSystem sDS)
                {
                    var visual = new VSerialDriveSystem(sDS);
                    if (sDS.IsKnown)
                    {
                        visual.Update();
                        visual.UpdateSequenceHeader();
                    }
                    _Dispatcher?.Invoke(() => DevicesCollection.Add(visual));
                    SetDeviceInfoStatusString(visual);
                }
                else if (device is ExtendedCANOpenConverter cCV)
                {
                    // A known converter first has its filters reset, backward compatibility set
                    // and its own data read. Its bus is then searched before the converter is
                    // added to the tree.
                    var visual = new VCANOpenConverter(cCV);
                    if (cCV.IsKnown)
                    {
                        visual.ResetFiltersCommand.Execute(null);
                        visual.SetBackwardCompatibility();
                        visual.Update();
                        SearchBusDevices(visual);
                        UpdateBusDeviceInfos(visual);
                    }
                    _Dispatcher?.Invoke(() => DevicesCollection.Add(visual));
                    SetDeviceInfoStatusString(visual);
                    // Covers unknown converters, which skip the block above, and known converters
                    // whose first bus search found nothing.
                    if (visual.BusDevices.Count == 0)
                    {
                        SearchBusDevices(visual);
                        UpdateBusDeviceInfos(visual);
                    }
                }
                else if (device is ExtendedSerialControllerBoard sCB)
                {
                    var visual = new VSerialControllerBoard(sCB);
                    if (sCB.IsKnown)
                    {
                        visual.Update();
                    }
                    _Dispatcher?.Invoke(() => DevicesCollection.Add(visual));
                    SetDeviceInfoStatusString(visual);
                }
            }
        }

        /// <summary>
        /// Sets the status string to "NOT REGISTERED" if the device is not known, otherwise to "NOT
        /// RELEASED" if it is not released, otherwise to an empty string. Known is checked first,
        /// so a device that is both unknown and unreleased shows "NOT REGISTERED". Elements of
        /// other types are left unchanged.
        /// </summary>
        private void SetDeviceInfoStatusString(ICommunicator device)
        {
            if (device is VSerialDriveSystem sDS)
            {
                sDS.DeviceInfoStatusString = sDS.IsKnown == false ? "NOT REGISTERED" : sDS.IsReleased == false ? "NOT RELEASED" : "";
            }
            else if (device is VCANOpenConverter cc)
            {
                cc.DeviceInfoStatusString = cc.IsKnown == false ? "NOT REGISTERED" : cc.IsReleased == false ? "NOT RELEASED" : "";
            }
            else if (device is VSerialControllerBoard cb)
            {
                cb.DeviceInfoStatusString = cb.IsKnown == false ? "NOT REGISTERED" : cb.IsReleased == false ? "NOT RELEASED" : "";
            }
            else if (device is VCANOpenDriveSystem cDS)
            {
                cDS.DeviceInfoStatusString = cDS.IsKnown == false ? "NOT REGISTERED" : cDS.IsReleased == false ? "NOT RELEASED" : "";
            }
            else if (device is VCANOpenControllerBoard cCB)
            {
                cCB.DeviceInfoStatusString = cCB.IsKnown == false ? "NOT REGISTERED" : cCB.IsReleased == false ? "NOT RELEASED" : "";
            }
        }

        /// <summary>
        /// Only bus items that are CANOpenDriveSystem are handled. Known ones get their data and
        /// sequence header read again, then their status string set. All other bus items are left
        /// as they are.
        /// </summary>
        private void UpdateBusDeviceInfos(VCANOpenConverter vCANOpenConverter)
        {
            foreach (var item in vCANOpenConverter.BusDevices)
            {
                if (item is CANOpenDriveSystem cDS)
                {
                    if (cDS.IsKnown)
                    {
                        item.Update();
                        item.UpdateSequenceHeader();
                    }
                    SetDeviceInfoStatusString(item);
                }
            }
        }

        /// <summary>
        /// SuppressDownload is applied before the first full search, which passes null as the set
        /// of identifiers. The update timer is started without checking its setting, because its
        /// handler checks the setting and stops itself when the setting is off. The ping and search
        /// timers start only when their settings are enabled.
        /// </summary>
        public void Initialize()
        {
            Core.SuppressDownload = Settings.Default.SuppressDownload;
            Core.SearchDevicesSync(null);

            _UpdateTimer.Start();
            if (Settings.Default.PingTimerEnabled)
            {
                _PingTimer.Start();
            }

            if (Settings.Default.SearchNewDevicesTimerEnabled)
            {
                _SearchNewDevicesTimer.Start();
            }
        }

        public void Activated()
        {
        }

        public void Deactivated()
        {

        }

        public void Closing()
        {

        }
    }
}
