/*
 * Supplies VisibilityConverterBase with MainViewModelState as its type argument and adds no
 * behaviour of its own.
 */
using System.Windows;
using Mellera.OnlineBackup.CommonUI.Converters;
using Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class StateToVisibilityConverter : VisibilityConverterBase<MainViewModelState>
    {
    }
}
