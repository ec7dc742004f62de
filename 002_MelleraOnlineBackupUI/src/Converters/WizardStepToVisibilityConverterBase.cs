using System;
using Mellera.OnlineBackup.CommonUI.Converters;

namespace Mellera.OnlineBackup.UI.Converters
{
    /// <summary>
    /// Visible on the wizard step named by the converter parameter, Collapsed on every other step.
    /// </summary>
    public abstract class WizardStepToVisibilityConverter<T> : VisibilityConverterBase<T>
        where T : struct, IConvertible
    {
    }
}
