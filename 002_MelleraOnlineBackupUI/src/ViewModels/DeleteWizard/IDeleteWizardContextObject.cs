/*
 * Holds the items to delete, which delete wizard steps receive as their context.
 */
using System.Collections.Generic;

namespace Mellera.OnlineBackup.UI.ViewModels.DeleteWizard
{
    public interface IDeleteWizardContextObject
    {
        IEnumerable<IDeleteItem> FilesToDelete { get; set; }
    }
}
