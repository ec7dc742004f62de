// The old product's service-locator namespace, still imported (unused) by
// RestoreWizardStepBackupSetViewModel.cs and RestoreWizardStepDestinationViewModel.cs.
namespace OnlineBackup.V3.Common.Utils.Container
{
}
