/*
 * An Idle subtype that adds no behaviour, so it can be told apart from plain Idle only by its
 * type.
 */
using Mellera.OnlineBackup.Core.Managers;

namespace Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates
{
    internal class IdleWithError : Idle
    {
        internal IdleWithError(MainViewModelState state) : base(state)
        {
        }
    }
}
