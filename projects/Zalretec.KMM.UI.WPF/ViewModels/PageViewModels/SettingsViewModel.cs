/*
 * Backs the settings page. Each bound property or command checks or clamps its input, writes it to
 * the user settings, and then informs other parts of the program through the Mediator or the Core.
 * The three timer intervals share one convention, where 0 means the timer is off, and their fields
 * start from the stored settings. The page lifecycle methods do nothing except Closing, which
 * writes back the app mode.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals;
using Zalretec.KMM.UI.WPF.Properties;
using System;
using System.Windows;
using System.Windows.Input;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
	public class SettingsViewModel : BaseViewModel, IPageViewModel
	{
		/// <summary>
		/// Lower bounds for the three intervals in milliseconds. The Int32.MaxValue maximum is
		/// applied only by LoggingIntervalMs; the other two setters check only Minimum.
		/// </summary>
		private static readonly MinMaxRange<int> _UpdateIntervalEdges = new MinMaxRange<int> { Minimum = 500, Maximum = Int32.MaxValue };
		private static readonly MinMaxRange<int> _PingIntervalEdges = new MinMaxRange<int> { Minimum = 5000, Maximum = Int32.MaxValue };
		private static readonly MinMaxRange<int> _SearchNewDevicesIntervalEdges = new MinMaxRange<int> { Minimum = 5000, Maximum = Int32.MaxValue };

		private int _UpdateIntervalMs = Properties.Settings.Default.UpdateTimerIntervalMs;
		/// <summary>
		/// A disabled timer shows as 0, while the stored interval stays in the settings.
		/// </summary>
		private int _PingIntervalMs = Properties.Settings.Default.PingTimerEnabled ? Properties.Settings.Default.PingTimerIntervalMs : 0;
		private int _SearchNewDevicesIntervalMs = Properties.Settings.Default.SearchNewDevicesTimerEnabled ? Properties.Settings.Default.SearchNewDevicesTimerIntervalMs : 0;
		private uint _PositionRangeDegree = Properties.Settings.Default.PositionRangeDegree;
		private ICommand _ChangeAppModeCommand;
		private ICommand _SuppressDownloadChangedCommand;
		private ICommand _ArticleNumberVisibilityChangedCommand;
		private ICommand _SerialNumberVisibilityChangedCommand;
		private ICommand _SequenceHeaderVisibilityChangedCommand;
		private ICommand _SequenceMemoryUsageVisibilityChangedCommand;
		private ICommand _DigitalInputsVisibilityChangedCommand;
		private ICommand _ChangeSequenceEditorCommand;
		private ICommand _ChangeLogLevelCommand;

		/// <summary>
		/// Always Collapsed, so any element bound to it stays hidden and takes no layout space.
		/// </summary>
		public static Visibility AdminModeRadioButtonVisibility
		{
			get
			{
				return Visibility.Collapsed;
			}
		}

		public int LoggingIntervalMs
		{
			get
			{
				return _UpdateIntervalMs;
			}
			set
			{
				// A value of 0 passes through and turns the timer off. Any other value is clamped
				// into [500, Int32.MaxValue], so 200 or -1 becomes 500. The settings write and the
				// notification run only when SetProperty reports a change.
				if (SetProperty(ref _UpdateIntervalMs, value == 0 ? 0 : Math.Min(_UpdateIntervalEdges.Maximum, Math.Max(_UpdateIntervalEdges.Minimum, value))))
				{
					// Only a positive value overwrites the stored interval, so switching off keeps
					// the last interval in the settings.
					if (_UpdateIntervalMs > 0)
					{
						Properties.Settings.Default.UpdateTimerIntervalMs = _UpdateIntervalMs;
					}
					Properties.Settings.Default.UpdateTimerEnabled = _UpdateIntervalMs > 0;

					// Listeners receive the enabled state as true or false, not the interval
					// itself.
					Models.Mediator.Notify(Models.Enumerations.MediatorToken.UpdateTimerEnableChanged, _UpdateIntervalMs > 0);
				}
			}
		}

		public int PingDevicesIntervalMs
		{
			get
			{
				return _PingIntervalMs;
			}
			set
			{
				// Listeners are told the timer is off before the value changes, and they get the
				// final enabled state at the end. Unlike LoggingIntervalMs, this runs on every
				// set, even when the value is unchanged.
				Models.Mediator.Notify(Models.Enumerations.MediatorToken.PingTimerEnableChanged, false);

				// set to practical minimum
				if (value != 0
					&& value < _PingIntervalEdges.Minimum)
				{
					// Only the lower bound is enforced: 3000 or -5 both become 5000, while 0 stays
					// 0 and disables the timer.
					value = _PingIntervalEdges.Minimum;
				}

				SetProperty(ref _PingIntervalMs, value);

				// The settings are written whether or not SetProperty saw a change. A 0 keeps the
				// previous stored interval and only clears the enabled flag.
				if (_PingIntervalMs > 0)
				{
					Properties.Settings.Default.PingTimerIntervalMs = _PingIntervalMs;
				}
				Properties.Settings.Default.PingTimerEnabled = _PingIntervalMs > 0;

				Models.Mediator.Notify(Models.Enumerations.MediatorToken.PingTimerEnableChanged, Properties.Settings.Default.PingTimerEnabled);
			}
		}

		public int SearchNewDevicesIntervalMs
		{
			get
			{
				return _SearchNewDevicesIntervalMs;
			}
			set
			{
				// Same sequence as PingDevicesIntervalMs: announce off, raise any nonzero value
				// below 5000 to 5000, store it, then announce the resulting enabled state.
				Models.Mediator.Notify(Models.Enumerations.MediatorToken.SearchNewDevicesTimerEnableChanged, false);

				// set to practical minimum
				if (value != 0
					&& value < _SearchNewDevicesIntervalEdges.Minimum)
				{
					value = _SearchNewDevicesIntervalEdges.Minimum;
				}

				SetProperty(ref _SearchNewDevicesIntervalMs, value);

				if (_SearchNewDevicesIntervalMs > 0)
				{
					Properties.Settings.Default.SearchNewDevicesTimerIntervalMs = _SearchNewDevicesIntervalMs;
				}
				Properties.Settings.Default.SearchNewDevicesTimerEnabled = _SearchNewDevicesIntervalMs > 0;

				Models.Mediator.Notify(Models.Enumerations.MediatorToken.SearchNewDevicesTimerEnableChanged, Properties.Settings.Default.SearchNewDevicesTimerEnabled);
			}
		}

		public uint PositionRangeDegree
		{
			get
			{
				return _PositionRangeDegree;
			}
			set
			{
				// Values above 214748364 are capped to it, so 300000000 stores 214748364. The
				// setting is written only when the value changed.
				if(SetProperty(ref _PositionRangeDegree, Math.Min(214748364, value)))
				{
					Properties.Settings.Default.PositionRangeDegree = _PositionRangeDegree;
				}
			}
		}

		public ICommand ChangeAppModeCommand
		{
			get
			{
				// The command is built on first access and cached in the field, so every binding
				// gets the same instance.
				return _ChangeAppModeCommand ?? (
					_ChangeAppModeCommand = new RelayCommand(
						obj =>
						{
							// Parameters that are not an AppMode are ignored. Both the setting and
							// CurrentAppMode are updated here, and Closing later rewrites the
							// setting.
							if (obj is AppMode)
							{
								AppMode targetAppMode = (AppMode)obj;
								Properties.Settings.Default.CurrentAppMode = targetAppMode;
								CurrentAppMode = targetAppMode;
							}
						})
					);
			}
		}

		public ICommand SuppressDownloadChangedCommand
		{
			get
			{
				return _SuppressDownloadChangedCommand ?? (
					_SuppressDownloadChangedCommand = new RelayCommand(
						obj =>
						{
							if (obj is bool)
							{
								bool status = (bool)obj;
								Properties.Settings.Default.SuppressDownload = status;
								// The flag is kept in two places: the persisted setting and the
								// live Core.
								Core.SuppressDownload = status;
							}
						})
					);
			}
		}

		public ICommand ArticleNumberVisibilityChangedCommand
		{
			get
			{
				return _ArticleNumberVisibilityChangedCommand ?? (
					_ArticleNumberVisibilityChangedCommand = new RelayCommand(
						obj =>
						{
							// Each visibility command stores its own setting but sends the same
							// PropertyVisibilityChanged token with no payload, so listeners must
							// read the settings to see what changed.
							if (obj is PropertyVisibility)
							{
								PropertyVisibility targetVisibility = (PropertyVisibility)obj;
								Properties.Settings.Default.ArticleNumberVisibility = targetVisibility;

								// notify observers
								Models.Mediator.Notify(Models.Enumerations.MediatorToken.PropertyVisibilityChanged, null);
							}
						})
					);
			}
		}

		public ICommand SerialNumberVisibilityChangedCommand
		{
			get
			{
				return _SerialNumberVisibilityChangedCommand ?? (
					_SerialNumberVisibilityChangedCommand = new RelayCommand(
						obj =>
						{
							if (obj is PropertyVisibility)
							{
								PropertyVisibility targetVisibility = (PropertyVisibility)obj;
								Properties.Settings.Default.SerialNumberVisibility = targetVisibility;

								// notify observers
								Models.Mediator.Notify(Models.Enumerations.MediatorToken.PropertyVisibilityChanged, null);
							}
						})
					);
			}
		}

		public ICommand SequenceHeaderVisibilityChangedCommand
		{
			get
			{
				return _SequenceHeaderVisibilityChangedCommand ?? (
					_SequenceHeaderVisibilityChangedCommand = new RelayCommand(
						obj =>
						{
							if (obj is PropertyVisibility)
							{
								PropertyVisibility targetVisibility = (PropertyVisibility)obj;
								Properties.Settings.Default.SequenceHeaderVisibility = targetVisibility;

								// notify observers
								Models.Mediator.Notify(Models.Enumerations.MediatorToken.PropertyVisibilityChanged, null);
							}
						})
					);
			}
		}

		public ICommand SequenceMemoryUsageVisibilityChangedCommand
		{
			get
			{
				return _SequenceMemoryUsageVisibilityChangedCommand ?? (
					_SequenceMemoryUsageVisibilityChangedCommand = new RelayCommand(
						obj =>
						{
							if (obj is PropertyVisibility)
							{
								PropertyVisibility targetVisibility = (PropertyVisibility)obj;
								Properties.Settings.Default.SequenceMemoryUsageVisibility = targetVisibility;

								// notify observers
								Models.Mediator.Notify(Models.Enumerations.MediatorToken.PropertyVisibilityChanged, null);
							}
						})
					);
			}
		}

		public ICommand DigitalInputsVisibilityChangedCommand
		{
			get
			{
				return _DigitalInputsVisibilityChangedCommand ?? (
					_DigitalInputsVisibilityChangedCommand = new RelayCommand(
						obj =>
						{
							if (obj is PropertyVisibility)
							{
								PropertyVisibility targetVisibility = (PropertyVisibility)obj;
								Properties.Settings.Default.DigitalInputsVisibility = targetVisibility;

								// notify observers
								Models.Mediator.Notify(Models.Enumerations.MediatorToken.PropertyVisibilityChanged, null);
							}
						})
					);
			}
		}

		public ICommand ChangeSequenceEditorCommand
		{
			get
			{
				return _ChangeSequenceEditorCommand ?? (
					_ChangeSequenceEditorCommand = new RelayCommand(
						obj =>
						{
							// Unlike the visibility commands, this notification carries the chosen
							// editor as its payload.
							if (obj is SequenceEditor)
							{
								SequenceEditor selectedEditor = (SequenceEditor)obj;
								Properties.Settings.Default.SelectedSequenceEditor = selectedEditor;

								// notifiy observers
								Models.Mediator.Notify(MediatorToken.SequenceEditorChanged, selectedEditor);
							}
						})
					);
			}
		}

		public ICommand ChangeLogLevelCommand
		{
			get
			{
				return _ChangeLogLevelCommand ?? (
					_ChangeLogLevelCommand = new RelayCommand(obj =>
					{
						if (obj is LogLevel)
						{
							LogLevel logLevel = (LogLevel)obj;

							Properties.Settings.Default.LogLevelDisplayed = logLevel;
							// The cast relies on LogLevel values numbering the same as Serilog's
							// LogEventLevel. The displayed level is saved, and the running
							// logger's minimum level changes at once.
							Logger.LevelSwitch.MinimumLevel = (Serilog.Events.LogEventLevel)logLevel;
						}
					})
					);
			}
		}

		#region constructors

		public SettingsViewModel()
		{

		}

		#endregion constructors

		#region methods

		public void Initialize()
		{

		}

		public void Activated()
		{

		}

		public void Deactivated()
		{

		}

		/// <summary>
		/// Any app mode other than User is saved as Expert, so Closing only ever persists one of
		/// these two modes.
		/// </summary>
		public void Closing()
		{
			// keep user mode, every other mode is stored as expert mode
			if (CurrentAppMode == AppMode.User)
			{
				Properties.Settings.Default.CurrentAppMode = AppMode.User;
			}
			else
			{
				Properties.Settings.Default.CurrentAppMode = AppMode.Expert;
			}
		}

		#endregion methods
	}
}
