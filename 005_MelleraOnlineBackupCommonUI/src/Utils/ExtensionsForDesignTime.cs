/*
 * Lets controls and view models ask whether they are running in the XAML designer; both overloads
 * ignore their argument and check design mode the same way.
 */
using Mellera.OnlineBackup.Common.BaseClasses;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Mellera.OnlineBackup.CommonUI.Utils
{
    public static class ExtensionsForDesignTime
    {
        #region public methods

        public static bool IsInDesignTime(this ContentControl control)
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public static bool IsInDesignTime(this ViewModelBase viewModel)
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        #endregion
    }
}
