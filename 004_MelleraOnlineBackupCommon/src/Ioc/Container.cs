/*
 * Creates the shared Windsor container lazily under a lock, so concurrent first calls get the same
 * object. Resolve goes through Instance, so it builds a container again if none exists.
 */
using Castle.Windsor;

namespace Mellera.OnlineBackup.Common.Ioc
{
    /// <summary>
    /// The program's one Windsor container. After Dispose the next use of Instance starts a new,
    /// empty container.
    /// </summary>
    public static class Container
    {
        private static readonly object s_Lock = new object();
        private static IWindsorContainer s_Instance;

        public static IWindsorContainer Instance
        {
            get
            {
                lock (s_Lock)
                {
                    if (s_Instance == null)
                        s_Instance = new WindsorContainer();

                    return s_Instance;
                }
            }
        }

        public static T Resolve<T>()
        {
            return Instance.Resolve<T>();
        }

        public static void Dispose()
        {
            IWindsorContainer instance;
            lock (s_Lock)
            {
                instance = s_Instance;
                s_Instance = null;
            }

            // Disposed outside the lock so a slow teardown does not hold up Instance callers, who
            // already see the cleared field and get a new container.
            instance?.Dispose();
        }
    }
}
