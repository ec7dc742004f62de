/*
 * Supplies VisibilityConverterBase with BackupInterval as its type argument and adds no behaviour
 * of its own.
 */
using Mellera.OnlineBackup.Common.Entities;
using Mellera.OnlineBackup.CommonUI.Converters;

namespace Mellera.OnlineBackup.UI.Converters
{
    public class BackupIntervalToVisibilityConverter : VisibilityConverterBase<BackupInterval>
    {
    }
}
