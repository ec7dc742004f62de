using Castle.Windsor;
using Quartz;
using Quartz.Spi;

namespace Mellera.OnlineBackup.Common.Ioc
{
    /// <summary>
    /// Lets Quartz build each job through the container, by the job type it was scheduled with
    /// (for example IBackupJob), and release it after the run.
    /// </summary>
    public class IocJobFactory : IJobFactory
    {
        private readonly IWindsorContainer m_Container;

        public IocJobFactory(IWindsorContainer container)
        {
            m_Container = container;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            return (IJob)m_Container.Resolve(bundle.JobDetail.JobType);
        }

        public void ReturnJob(IJob job)
        {
            m_Container.Release(job);
        }
    }
}
