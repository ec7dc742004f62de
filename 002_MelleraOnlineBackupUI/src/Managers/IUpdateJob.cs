using Quartz;

namespace Mellera.OnlineBackup.UI.Managers
{
    /// <summary>
    /// Quartz job for the scheduled update check.
    /// </summary>
    public interface IUpdateJob : IJob
    {
    }
}
