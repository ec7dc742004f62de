/*
 * Fixes the generic step-to-Visibility converter's type argument to the setup and delete wizard
 * step enums, so XAML can name each.
 */
using System.Windows;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class SetupWizardStepToVisibilityConverter : WizardStepToVisibilityConverter<ViewModels.SetupWizardViewModel.WizardStep>
    {
    }

    public class DeleteWizardStepToVisibilityConverter : WizardStepToVisibilityConverter<ViewModels.DeleteWizardViewModel.WizardStep>
    {
    }
}
