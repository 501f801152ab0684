/*
 * Describes a setting point that WPF views can bind. It extends ISettingPoint with a write
 * command, a visibility, loading from the device, the current app mode and two callbacks the owner
 * assigns.
 */
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zalretec.KMM.UI.WPF.Interfaces
{
    public interface IVisualSettingPoint : INotifyPropertyChanged, ISettingPoint
    {
        Action StoreParameterAction { get; set; }

        Action ResetDeviceAction { get; set; }

        ICommand WriteValueCommand { get; }

        Visibility PointVisibility { get; }

        void LoadDeviceValue();

        AppMode CurrentAppMode { get; set; }
    }
}
