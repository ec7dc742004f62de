/*
 * A trial-ended state that takes all its behaviour from Error and adds only a type of its own.
 */
namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    public class TrialEnded : Error
    {
        #region Constructor(s)

        internal TrialEnded(MainViewModelState state)
            : base(state)
        {
        }

        #endregion // Constructor(s)
    }
}
