/*
 * A Quartz job that also reports whether it is busy right now.
 */
using Quartz;

namespace Mellera.OnlineBackup.Core.Managers
{
    public interface IDeleteJob : IJob
    {
        bool IsWorking { get; }
    }
}
