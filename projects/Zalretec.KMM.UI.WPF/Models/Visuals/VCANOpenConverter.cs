/*
 * Wraps an extended CANOpen converter model for a WPF view, exposing bindable status, errors,
 * temperature, runtime, error counters and settings, plus commands for disconnecting, resetting,
 * resetting filters, changing the bitrate and opening links. Update polls the tracking and online
 * tables that hold status, error, counter or temperature points, builds fresh error and counter
 * collections, and publishes them through SetProperty so bindings refresh. Ping, Update, Reset,
 * SetBackwardCompatibility, ChangeBitrate and the bitrate dialog flow all lock on the instance, so
 * device commands and polling don't interleave. Reset chains into SetBackwardCompatibility, and
 * ChangeBitrate chains into Reset after sending and storing. GetNewDevices reports bus drives
 * whose keys have no matching BusDevices entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows;
using Zalretec.Framework;
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Serial;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints;
using Zalretec.KMM.UI.WPF.Views;

namespace Zalretec.KMM.UI.WPF.Models.Visuals
{
	/// <summary>
	/// Class to visualize a CANOpen converter.
	/// </summary>
	public class VCANOpenConverter : ExtendedCANOpenConverter, IVisualConverter
	{
		#region interface IVisual

		uint IVisualElement.Identifier => (uint)Identifier;

		/// <summary>
		/// Gets the identifier string.
		/// </summary>
		public string IdentifierString => IsSimulated ? String.Format("SIM {0}", Identifier) : String.Format("COM {0}", Identifier);


		/// <summary>
		/// Gets the article number winth the index string.
		/// </summary>
		public string ArticleNumberIndexString => String.Format("{0}.{1:000}", ArticleNumber, ArticleIndex);

		/// <summary>
		/// Gets if bootloader exist.
		/// </summary>
		public bool HasBootloader => (Bootloader != null) && (!String.IsNullOrEmpty(Bootloader.FileName));

		/// <summary>
		/// Gets if the reset command exists.
		/// </summary>
		public bool CanReset => CommandsList.Any(c => c.KMMTag == KMMTag.Reset);

		/// <summary>
		/// Gets if the backward compatibility command exists.
		/// </summary>
		public bool CanSetBackwardCompatibility => CommandsList.Any(c => c.Command.ToLower().Contains("wx#0d#xl1[$command]#xl4[$data32]#ck"));


		/// <summary>
		/// Gets if the datasheet row is underlined.
		/// </summary>
		public bool DatasheetDeposited => DatasheetLink != null;

		#endregion


		#region IVisualElement

		/// <summary>
		/// Gets or sets the select state.
		/// </summary>
		public bool IsSelected
		{
			get { return _IsSelected; }
			set { SetProperty(ref _IsSelected, value); }
		}
		private bool _IsSelected;

		/// <summary>
		/// Gets or sets the status text.
		/// </summary>
		public string Status
		{
			get { return _Status; }
			private set { SetProperty(ref _Status, value); }
		}
		/// <summary>
		/// Shows "N/A" until an Update pass reads a point tagged DeviceStatus.
		/// </summary>
		private string _Status = "N/A";

		/// <summary>
		/// Gets flagt if errors are pending.
		/// </summary>
		public bool HasErrors => ErrorsList.Count > 0;

		/// <summary>
		/// Gets or sets error list.
		/// </summary>
		public List<string> ErrorsList
		{
			get { return _ErrorsList; }
			set
			{
				// SetProperty compares with Equals, which for lists is reference equality, so
				// assigning a new list always notifies even when the contents match. HasErrors is
				// derived from the list, so its change is raised here as well.
				if (SetProperty(ref _ErrorsList, value))
				{
					OnPropertyChanged(nameof(HasErrors));
				}
			}
		}
		/// <summary>
		/// Starts empty, so HasErrors is false before the first Update.
		/// </summary>
		private List<string> _ErrorsList = new List<string>();

		#endregion


		#region IVisualDevice

		/// <summary>
		/// Gets or sets temperature of device.
		/// </summary>
		public double Temperature
		{
			get { return _Temperature; }
			private set
			{
				// TemperatureString is derived from this value, so it is notified only when the
				// value actually changes.
				if (SetProperty(ref _Temperature, value))
				{
					OnPropertyChanged(nameof(TemperatureString));
				}
			}
		}
		/// <summary>
		/// NaN marks "not read yet". Double.Equals treats NaN as equal to NaN, so setting NaN again
		/// raises no notification.
		/// </summary>
		private double _Temperature = Double.NaN;

		/// <summary>
		/// Gets the temperature string.
		/// </summary>
		public string TemperatureString
		{
			get
			{
				// For example, 42.5 gives "42.5 °C". String.Format here uses the current culture
				// for the decimal separator.
				if (!Double.IsNaN(Temperature))
				{
					return String.Format("{0} °C", Temperature);
				}
				return "N/A";
			}
		}

		/// <summary>
		/// Gets or sets runtime of device.
		/// </summary>
		public double TotalRuntime
		{
			get { return _TotalRuntime; }
			private set
			{
				if (SetProperty(ref _TotalRuntime, value))
				{
					OnPropertyChanged(nameof(TotalRuntimeString));
				}
			}
		}
		/// <summary>
		/// NaN until a UsagePar point is read. TotalRuntimeString then shows "N/A".
		/// </summary>
		private double _TotalRuntime = Double.NaN;

		/// <summary>
		/// Gets the runtime string.
		/// </summary>
		public string TotalRuntimeString
		{
			get
			{
				// For example, 1200 gives "1200 h".
				if (!Double.IsNaN(TotalRuntime))
				{
					return String.Format("{0} h", TotalRuntime);
				}
				return "N/A";
			}
		}

		/// <summary>
		/// Gets or sets error counter collection.
		/// </summary>
		public ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection
		{
			get { return _ErrorCountersCollection; }
			private set { SetProperty(ref _ErrorCountersCollection, value); }
		}
		/// <summary>
		/// Update replaces this collection as a whole rather than editing it in place, so bindings
		/// see a single property change.
		/// </summary>
		private ObservableCollection<KeyValuePair<string, int>> _ErrorCountersCollection = new ObservableCollection<KeyValuePair<string, int>>();

		/// <summary>
		/// Gets or sets setting point collection.
		/// </summary>
		public ObservableCollection<IVisualSettingPoint> SettingsCollection { get; }

		/// <summary>
		/// Gets the device list.
		/// </summary>
		public ObservableCollection<IVisualControllerBoard> BusDevices { get; } = new ObservableCollection<IVisualControllerBoard>();

		#endregion


		#region fields and methods

		public bool ShowAdminFunctions
		{
			get { return _ShowTestFunctions; }
			set { SetProperty(ref _ShowTestFunctions, value); }
		}
		/// <summary>
		/// The app mode setting is read once, when the instance is created. Later changes to the
		/// setting only apply through the setter.
		/// </summary>
		private bool _ShowTestFunctions = Properties.Settings.Default.CurrentAppMode == AppMode.Admin;

		public bool IsTesting
		{
			get { return _IsTesting; }
			set { SetProperty(ref _IsTesting, value); }
		}
		private bool _IsTesting = false;

		public string DeviceInfoStatusString
		{
			get { return _DeviceInfoStatusString; }
			set { SetProperty(ref _DeviceInfoStatusString, value); }
		}
		private string _DeviceInfoStatusString = "";

		public CanBitrates Bitrate
		{
			get { return _Bitrate; }
			set { SetProperty(ref _Bitrate, value); }
		}
		private CanBitrates _Bitrate;
		/// <summary>
		/// Makes Update read the bitrate on its first pass that completes without error.
		/// ChangeBitrate sets it to true again so the next Update rereads the bitrate from the
		/// device.
		/// </summary>
		private bool _GetBitrateOnce = true;

		/// <summary>
		/// Lowercase names of error bits that Update treats as information and leaves out of
		/// ErrorsList.
		/// </summary>
		private List<string> _InfoBitsInErrorByte = new List<string>() {"xtalactive", "terminationset"};

		#region ICommands

		public ICommand DisconnectCommand
		{
			// Created on first access and cached, so every binding gets the same command instance.
			// The other commands below follow the same pattern.
			get { return _DisconnectCommand ?? (_DisconnectCommand = new RelayCommand(obj => Disconnect())); }
		}
		private ICommand _DisconnectCommand = null;

		public ICommand ResetConverterCommand
		{
			get { return _ResetConverterCommand ?? (_ResetConverterCommand = new RelayCommand(obj => Reset())); }
		}
		private ICommand _ResetConverterCommand = null;

		public ICommand ResetFiltersCommand
		{
			get
			{
				// The can-execute check looks for a command tagged ResetFilters each time it is
				// evaluated.
				return _ResetFiltersCommand ?? (_ResetFiltersCommand = new RelayCommand(obj => ResetFilters(),
					obj => { return CommandsList.Any(c => c.KMMTag == KMMTag.ResetFilters); }));
			}
		}
		private ICommand _ResetFiltersCommand = null;

		public ICommand OpenControllerDatasheetCommand
		{
			get { return _OpenControllerDatasheetCommand ?? (_OpenControllerDatasheetCommand = new RelayCommand(obj => OpenWebsite(ControllerDatasheetLink))); }
		}
		private ICommand _OpenControllerDatasheetCommand = null;

		public ICommand OpenComProtocolCommand
		{
			get { return _OpenComProtocolCommand ?? (_OpenComProtocolCommand = new RelayCommand(obj => OpenWebsite(ProtocolLink))); }
		}
		private ICommand _OpenComProtocolCommand = null;

		public ICommand StartTestsCommand
		{
			// Only notifies the Mediator with this converter. The test run itself is handled by
			// whoever receives StartDeviceTest.
			get { return _StartTestsCommand ?? (_StartTestsCommand = new RelayCommand(obj => Mediator.Notify(MediatorToken.StartDeviceTest, this))); }
		}
		private ICommand _StartTestsCommand = null;

		public ICommand ChangeBitrateProcessCommand
		{
			get { return _ChangeBitrateProcessCommand ?? (_ChangeBitrateProcessCommand = new RelayCommand(obj => ChangeBitrateProcess())); }
		}
		private ICommand _ChangeBitrateProcessCommand = null;

		#endregion
		#endregion


		#region constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="VCANOpenConverter" /> class.
		/// </summary>
		/// <param name="canOpenConverter">CANOpen converter.</param>
		public VCANOpenConverter(ExtendedCANOpenConverter canOpenConverter) : base(canOpenConverter)
		{
			// Yields an empty collection when the passed converter's settings table is null or
			// unreadable.
			SettingsCollection = GenerateSettings(canOpenConverter.Settings);

			// add setting reference methods
			SettingsCollection.ForEach(sp =>
			{
				// Whether each action is set is decided once, here; without a command tagged
				// Store, the action stays null. When the action is present, it looks the command
				// up again each time it is invoked.
				sp.StoreParameterAction = CommandsList.Any(c => c.KMMTag == KMMTag.Store) ? () => { CommandsList.First(c => c.KMMTag == KMMTag.Store).Send(); } : (Action)null;
				sp.ResetDeviceAction = CommandsList.Any(c => c.KMMTag == KMMTag.Reset) ? () => { CommandsList.First(c => c.KMMTag == KMMTag.Reset).Send(); } : (Action)null;
			});
		}

		#endregion


		#region local methods

		/// <summary>
		/// Open an webpage in the browser.
		/// </summary>
		/// <param name="uri">Web address to open.</param>
		private static void OpenWebsite(Uri uri)
		{
			try
			{
				// A null uri also throws inside the try and ends in the empty catch, so the
				// command then does nothing.
				Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
			}
			catch
			{
				// while opening a website sometimes an error in windows occurs but all still works fine
			}
		}

		/// <summary>
		/// Generate setting as visual points.
		/// </summary>
		/// <returns>Collection of setting points.</returns>
		private static ObservableCollection<IVisualSettingPoint> GenerateSettings(ISettingsTable table)
		{
			var retValue = new ObservableCollection<IVisualSettingPoint>();

			// Returns an empty collection rather than null, so SettingsCollection always holds a
			// collection.
			if (table != null && table.CanRead)
			{
				foreach (var sp in table)
				{
					// Only numeric, enum and bitfield setting points get a visual wrapper; any
					// other kind is skipped.
					if (sp is NumericSettingPoint nsp)
					{
						retValue.Add(new VNumericSettingPoint(nsp));
					}
					else
					{
						if (sp is EnumSettingPoint esp)
						{
							retValue.Add(new VEnumSettingPoint(esp));
						}
						else
						{
							if (sp is BitfieldSettingPoint bsp)
							{
								retValue.Add(new VBitfieldSettingPoint(bsp));
							}
						}
					}
				}
			}

			return retValue;
		}

		/// <summary>
		/// Warns debug build if no matching property to given property name is found.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		[Conditional("DEBUG")]
		private void VerifyPropertyName(string propertyName)
		{
			// If you raise PropertyChanged and do not specify a correct property name,
			// you can use the implicit WPF PropertyDescriptorClass to verify the PropertyName exists in a
			// BindingOperations.SetBinding context. Only available in .NET 4.0 or higher framework (System.ComponentModel.TypeDescriptor).
			// This method is only for debug purposes (UnitTests)
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
				throw new ArgumentNullException(GetType().Name + " does not contain property " + propertyName + "!");
		}

		private void Disconnect()
		{
			Logger.Debug("Disconnect " + IdentifierString);

			// If any bus device behind this converter is selected, selection moves to the
			// converter. SelectedElementChanged is sent once for each selected bus device.
			foreach (var bd in BusDevices)
			{
				if (bd.IsSelected)
				{
					IsSelected = true;
					Mediator.Notify(MediatorToken.SelectedElementChanged, this);
				}
			}
			// The mediator is told about the disconnect before the connection is closed.
			Mediator.Notify(MediatorToken.DisconnectDevice, this);
			CloseConnection();
		}

		private void ResetFilters()
		{
			// The "as" cast yields null when no command has the tag. The Placeholders access then
			// throws NullReferenceException, which the second handler reports.
			var command = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.ResetFilters) as CommandTable;
			try
			{
				// The placeholder count chooses the call: zero sends with no arguments, one sends
				// the bitrate's byte value as a decimal string, and three adds "0" and "0". Any
				// other count sends nothing. For example, a bitrate whose byte value is 4 is sent
				// as "4".
				if (command.Placeholders.Length == 0)
				{
					command.Send();
				}
				else
				{
					var bitrate = GetBitrate();
					if (bitrate != CanBitrates.Unknown)
					{
						if (command.Placeholders.Length == 1)
						{
							command.Send(((byte)bitrate).ToString());
						}
						else if (command.Placeholders.Length == 3)
						{
							command.Send(((byte)bitrate).ToString(), "0", "0");
						}
					}
					else
					{
						// An unknown bitrate is routed into the NullReferenceException handler, so
						// it shows the same warning as a missing command.
						throw new NullReferenceException();
					}
				}
			}
			catch (TimeoutException te)
			{
				Logger.Error(String.Format("Timeout exception during reset filters command. Command was \"{0}\".", command.Command), te);
				KmmMessenger.Show(te);
			}
			catch (NullReferenceException nre)
			{
				Logger.Error("Command for reset filters not found.", nre);
				MyMessageBox.Show("Null reference exception in serial communication.\nCommand not executed.", nre.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			catch (Exception e)
			{
				Logger.Error(String.Format("Unexpected exception during reset filters command. Command was \"{0}\".", command.Command), e);
				MyMessageBox.Show(String.Format("Unexpected exception in serial communication of type {0}.\nCommand not executed.", e.GetType().Name), e.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void ChangeBitrateProcess()
		{
			// Stops with an information message while Count is above zero.
			if (Count > 0)
			{
				MyMessageBox.Show("Device connected to the converter.\n\nDisconnect device or change bitrate over device (in CONFIGURATION) to change device and converter together.", "Changing Bitrate", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			if (CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.ChangeBitrate) is CommandTable command)
			{
				// The lock is held while the modal dialogs are open, so Update and Ping on other
				// threads wait until the user closes them.
				lock (this)
				{
					var oldBitrate = GetBitrate();
					// The options come from the enumeration keys of the first placeholder. The
					// typed range variable "byte bitrate" below applies Cast<byte>() to them, so
					// those keys must be byte values.
					var bitrateOptions = command.Placeholders[0].Enumerations.Keys.ToList();
					var bitrateSelectionWindow = new SelectBitrateWindow((from byte bitrate in bitrateOptions select (CanBitrates)bitrate).ToList(), oldBitrate);
					// ShowDialog returns a nullable bool, and only true continues; cancel or close
					// leaves the bitrate unchanged.
					if (bitrateSelectionWindow.ShowDialog() == true)
					{
						MessageBoxResult res = MyMessageBox.Show("If bitrate on converter is changed, devices with different bitrate cannot be found anymore.\nPlease make sure devices are changed before.\n\n" +
							" Would you like to continue?", "Changing Bitrate",
							MessageBoxButton.YesNo, MessageBoxImage.Warning);

						if (res == MessageBoxResult.Yes)
						{
							var newBitrate = bitrateSelectionWindow.SelectedBitrate;
							ChangeBitrate(newBitrate);
						}
					}
				}
			}
			else
			{
				MyMessageBox.Show("Changing bitrate not available.", "Change Bitrate", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Reads the CAN bitrate of the converter from its tracking or online data
		/// (the data point tagged CAN_BITRATE, else the one named "bitrate").
		/// </summary>
		/// <returns>The bitrate, or <see cref="CanBitrates.Unknown"/> if the converter doesn't tell it.</returns>
		private CanBitrates GetBitrate()
		{
			// Prefers the first table that has a point tagged CAN_BITRATE, otherwise the first
			// table with a point whose name contains "bitrate" in any case. Tracking tables are
			// searched before online tables.
			var table = TrackingList.Concat(OnlineList).FirstOrDefault(t => t.Any(dp => dp.KMMTag == KMMTag.CAN_BITRATE))
				?? TrackingList.Concat(OnlineList).FirstOrDefault(t => t.Any(dp => dp.Name.ToLower().Contains("bitrate")));
			// Within the chosen table, the point is picked by the same preference: the tag first,
			// then the name.
			var point = table?.FirstOrDefault(dp => dp.KMMTag == KMMTag.CAN_BITRATE) ?? table?.FirstOrDefault(dp => dp.Name.ToLower().Contains("bitrate"));

			// The table is refreshed before it is read. Short-circuiting skips the Update call
			// when no point was found, and a failed Update also yields Unknown.
			if (point == null || !table.Update())
			{
				return CanBitrates.Unknown;
			}

			// Enum points contribute the numeric part of their parsed value, and other points
			// convert Value to int. The cast to CanBitrates succeeds even for numbers outside the
			// enum.
			return (CanBitrates)(point is EnumDataPoint enumPoint ? enumPoint.GetParsedValue().Item1 : Convert.ToInt32(point.Value));
		}

		/// <summary>
		/// Always sends three arguments, the bitrate byte plus "0" and "0". It waits 100 ms before
		/// the store command and again before the reset.
		/// </summary>
		public void ChangeBitrate(CanBitrates bitrate)
		{
			var command = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.ChangeBitrate) as CommandTable;
			var storeCommand = CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.Store) as CommandTable;
			lock (this)
			{
				// If either the change or the store command is missing, nothing is sent.
				if (command != null && storeCommand != null)
				{
					try
					{
						command.Send(((byte)bitrate).ToString(), "0", "0");  // change bitrate
						Task.Delay(100).Wait();
						storeCommand.Send();
						Task.Delay(100).Wait();
						// Reset takes the same lock again. Monitor locks are reentrant on the same
						// thread, so this doesn't block.
						Reset();
						// The new bitrate is set locally rather than read back. Setting
						// _GetBitrateOnce makes the next Update read it from the device.
						Bitrate = bitrate;
						_GetBitrateOnce = true;
						MyMessageBox.Show(String.Format("Bitrate of converter changed succesfully to {0}!", EnumHandler.GetEnumDescription(Bitrate)), "Changing Bitrate", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					catch (Exception e)
					{
						// If a send, store or reset throws, Bitrate and _GetBitrateOnce are left
						// as they were, since they are assigned after those calls.
						MyMessageBox.Show(String.Format("Changing bitrate failed.\n\n{0}", e.Message), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				else
				{
					MyMessageBox.Show("Store command not available, bitrate is not changed.", "Change Bitrate", MessageBoxButton.OK, MessageBoxImage.Information);
				}
			}
		}
		#endregion


		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// CallerMemberName supplies the calling property's name. Returns whether the value
		/// changed, so callers can raise notifications for derived properties only on a real
		/// change.
		/// </summary>
		protected bool SetProperty<T>(ref T reference, T newValue, [CallerMemberName]string propertyName = null)
		{
			if (!Equals(reference, newValue))
			{
				reference = newValue;
				OnPropertyChanged(propertyName);
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion


		#region ICommunicator

		/// <summary>
		/// Convertes the value to a string depending on the type.
		/// </summary>
		/// <returns>Device info string.</returns>
		public override string ToString() => base.ToString() + "[" + IdentifierString + "]";

		/// <summary>
		/// Check if communication with device is possible.
		/// </summary>
		/// <returns>True if ping successful.</returns>
		public bool Ping()
		{
			// A device that isn't known counts as reachable. For a known device, the first
			// tracking table is refreshed, and First requires at least one tracking table to
			// exist.
			if (IsKnown)
			{
				lock (this)
				{
					return TrackingList.First().Update();
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Updates all requested data points of the device.
		/// </summary>
		/// <returns>True if update was successful.</returns>
		public bool Update()
		{
			// A device that isn't known returns true and leaves every displayed value unchanged.
			if (IsKnown)
			{
				bool updateSuccessful = true;
				// A temporary that stays null means its data wasn't touched this pass, so the
				// current ErrorsList or ErrorCountersCollection is kept.
				List<string> tmpErrList = null;
				ObservableCollection<KeyValuePair<string, int>> tmpErrorCounters = null;

				lock (this)
				{
					// update status, errors, temperature and error counters if device is known
					try
					{
						// Only tables holding at least one of these four tags are refreshed. A
						// UsagePar point is therefore read only when its table also contains one
						// of them.
						foreach (var table in (TrackingList.Concat(OnlineList)).Where(t => (t.Any(dp => (dp.KMMTag == KMMTag.DeviceStatus) || (dp.KMMTag == KMMTag.ErrorStatus) || (dp.KMMTag == KMMTag.ErrorCounters) || (dp.KMMTag == KMMTag.TempPar)))))
						{
							if (table.Update())
							{
								foreach (var datapoint in table.Where(dp => dp.KMMTag.HasValue))
								{
									switch (datapoint.KMMTag)
									{
										case KMMTag.DeviceStatus:
											// The text part of the parsed enum value becomes the
											// status, or "N/A" when that text is null.
											Status = ((EnumDataPoint)datapoint).GetParsedValue().Item2 ?? "N/A";
											break;

										case KMMTag.ErrorStatus:
											tmpErrList = tmpErrList ?? new List<string>();
											var errors = datapoint as BitfieldDataPoint;
											if (errors != null)
											{
												// Every bit is checked, Size bytes times 8; for
												// example, Size 2 checks bits 0 to 15. Each set bit
												// not on the info list adds its name followed by a
												// "|" separator.
												for (byte i = 0; i < errors.Size * 8; i++)
												{
													if (errors[i].Item2)
													{
														var errName = errors[i].Item1;
														// The bit name is lowercased before the comparison
														// because the info list holds lowercase names.
														if (!_InfoBitsInErrorByte.Any(s => s == errName.ToLower()))
														{
															tmpErrList.Add(errors[i].Item1);
															tmpErrList.Add("|");
														}
													}
												}
											}
											break;

										case KMMTag.TempPar:
											Temperature = (datapoint as UByteDataPoint).GetFormatedValue();
											break;

										case KMMTag.UsagePar:
											TotalRuntime = (datapoint as UIntegerDataPoint).GetFormatedValue();
											break;

										case KMMTag.ErrorCounters:
											tmpErrorCounters = tmpErrorCounters ?? new ObservableCollection<KeyValuePair<string, int>>();
											if (datapoint is UShortDataPoint usdp)
											{

												// Counter values come from ushort or byte points.
												// Points of other types under this tag are skipped.
												var dp = new KeyValuePair<string, int>(usdp.Name, (int)usdp.GetFormatedValue());
												tmpErrorCounters.Add(dp);
											}
											else
											{
												if (datapoint is UByteDataPoint ubdp)
												{

													var dp = new KeyValuePair<string, int>(ubdp.Name, (int)ubdp.GetFormatedValue());
													tmpErrorCounters.Add(dp);
												}
											}
											break;
									}
								}
							}
							else
							{
								// A failed table update ends the loop. Values already set from
								// earlier tables stay, and the handler below records the failure.
								throw new ApplicationException("Can't update selected device!");
							}
						}

						if (_GetBitrateOnce)
						{
							// Runs only when every selected table updated without throwing.
							Bitrate = GetBitrate();
							_GetBitrateOnce = false;
						}

					}
					catch (ApplicationException)
					{
						// "COMError" is appended after any error names gathered before the
						// failure, and the method returns false.
						tmpErrList = tmpErrList ?? new List<string>();
						tmpErrList.Add("COMError");
						tmpErrList.Add("|");

						updateSuccessful = false;
					}
					catch (Exception)
					{
						// Any other exception propagates unchanged, and the lock is released as it
						// leaves.
						throw;
					}

					// remove separator at the end of the list
					if (tmpErrList != null)
					{
						// Drops the trailing separator. For example, bits A and B set give
						// ["A","|","B","|"], which becomes ["A","|","B"]. An empty list stays
						// empty, so HasErrors becomes false.
						if (tmpErrList.Count > 1)
						{
							tmpErrList.RemoveAt(tmpErrList.Count - 1);
						}
						// A new list is assigned on each pass, so SetProperty always raises the
						// change.
						ErrorsList = tmpErrList;
					}

					// finally set
					if (tmpErrorCounters != null)
					{
						ErrorCountersCollection = tmpErrorCounters;
					}
				}

				return updateSuccessful;
			}

			return true;
		}

		/// <summary>
		/// Triggers the reset method.
		/// </summary>
		public void Reset()
		{
			// The reset command is sent, then after a 100 ms wait, backward compatibility is set
			// up again.
			if (CanReset)
			{
				lock (this)
				{
					CommandsList.First(c => c.KMMTag == KMMTag.Reset).Send();
					Task.Delay(100).Wait();
					SetBackwardCompatibility();
				}
			}
		}

		public void SetBackwardCompatibility()
		{
			if (CanSetBackwardCompatibility)
			{
				lock (this)
				{
					// The register defaults to 0 when no table is tagged SuppInteractions or the
					// table has no point named like "device cntrl".
					var deviceControlRegister = TrackingList.FirstOrDefault(c => c.KMMTag == KMMTag.SuppInteractions);
					byte deviceControlRegisterCurrent = 0x00;
					if (deviceControlRegister != null)
					{
						var entry = deviceControlRegister.FirstOrDefault(dp => dp.Name.ToLower().Contains("device cntrl"));
						if (entry != null)
						{
							deviceControlRegister.Update();
							deviceControlRegisterCurrent = (byte)((entry as BitfieldDataPoint).Value);
						}
					}
					// Sends the subcommand byte and the register value with bit 0 set, both as
					// decimal strings. For example, a current value of 0x04 becomes 0x05 and is
					// sent as "5".
					var request = new List<string>() { ((byte)SubCommands.BackwardCompatibility).ToString(), Convert.ToString(deviceControlRegisterCurrent | 0x01) };
					// Uses the same command string that CanSetBackwardCompatibility checks, so the
					// command exists when this point is reached.
					CommandsList.FirstOrDefault(c => c.Command.ToLower().Contains("wx#0d#xl1[$command]#xl4[$data32]#ck")).Send(request.ToArray());
				}
			}
		}

		#endregion

		#region methods to add/update devices from serial adapter

		/// <summary>
		/// Gets all new found devices from converters and adds them in the list.
		/// </summary>
		/// <returns>Device list.</returns>
		public IEnumerable<ICommunicator> GetNewDevices()
		{
			// BusDrives is refreshed first. The query is deferred, so BusDevices is compared at
			// the time the caller enumerates the result.
			UpdateDrives();
			return BusDrives.Where(x => !BusDevices.Any(bd => bd.Identifier == x.Key)).Select(x => (CANOpenDriver)x.Value);
		}
		#endregion
	}
}
