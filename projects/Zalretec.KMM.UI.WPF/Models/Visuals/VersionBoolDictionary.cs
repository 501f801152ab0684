/*
 * A Dictionary from Version to bool, adding only an explicit parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
namespace Zalretec.KMM.UI.WPF.Models.Visuals 
{
    public class VersionBoolDictionary : Dictionary<Version, bool>
    {
        public VersionBoolDictionary() : base() { }
    }
}
