/*
 * Sets the common contract for every device in the WPF views. It extends IDevice and raises
 * property change notifications for binding. Read-only members report identity, status, errors,
 * runtime and settings. The view can set two flags, and three commands open documents or start
 * tests. Four methods close the connection, ping, update and reset.
 */
using System.Collections.Generic;
using Zalretec.KM.Framework.Interfaces.Devices;
using System.Windows.Controls;
using Zalretec.KMM.UI.WPF.Models;
using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zalretec.KMM.Model.Interfaces;
using System.Windows.Input;

namespace Zalretec.KMM.UI.WPF.Interfaces
{
    public interface IVisualElement : IDevice, INotifyPropertyChanged
    {
        #region Read-only properties

        uint Identifier { get; }

        string IdentifierString { get; }

        bool HasBootloader { get; }

        bool CanReset { get; }

        bool DatasheetDeposited { get; }

        bool IsSelected { get; }

        string Status { get; }

        bool HasErrors { get; }

        double TotalRuntime { get; }

        string TotalRuntimeString { get; }

        List<string> ErrorsList { get; }

        /// <summary>
        /// The collection is observable, so a bound view follows setting points as they are added
        /// or removed.
        /// </summary>
        ObservableCollection<IVisualSettingPoint> SettingsCollection { get; }

        #endregion

        #region Read-write properties

        bool ShowAdminFunctions { get; set; }

        bool IsTesting { get; set; }

        #endregion

        #region Commands

        ICommand OpenControllerDatasheetCommand { get; }

        ICommand OpenComProtocolCommand { get; }

        ICommand StartTestsCommand { get; }

        #endregion

        void CloseConnection();

        bool Ping();

        bool Update();

        void Reset();
    }
}
