using Mellera.OnlineBackup.CommonUI.Converters;
using Mellera.OnlineBackup.RestoreUI.ViewModels.RestoreMainWindowViewModelStates;

namespace Mellera.OnlineBackup.RestoreUI.Converters
{
    /// <summary>
    /// All the behaviour comes from VisibilityConverterBase, closed over the restore window's states.
    /// </summary>
    public class StateToVisibilityConverter : VisibilityConverterBase<RestoreMainWindowViewModelStateBase>
    {
    }
}
