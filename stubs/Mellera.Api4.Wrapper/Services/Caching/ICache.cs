// Stand-in for the vendor's Mellera.Api4.Wrapper web API client and its backup server (see README, "Stand-ins").
using System;

namespace Mellera.Api4.Wrapper.Services.Caching
{
    /// <summary>Holds one value for the caching services.</summary>
    public interface ICache<T>
    {
        bool TryGet(string key, out T value);

        void Set(string key, T value);
    }

    /// <summary>Keeps the last value for a fixed time.</summary>
    public class DefaultCache<T> : ICache<T>
    {
        private readonly TimeSpan m_Expiration;
        private readonly object m_Lock = new object();
        private string m_Key;
        private T m_Value;
        private DateTime m_ExpiresUtc;

        public DefaultCache(TimeSpan expiration)
        {
            m_Expiration = expiration;
        }

        public bool TryGet(string key, out T value)
        {
            lock (m_Lock)
            {
                value = m_Value;
                return m_Key != null && m_Key == key && DateTime.UtcNow < m_ExpiresUtc;
            }
        }

        public void Set(string key, T value)
        {
            lock (m_Lock)
            {
                m_Key = key;
                m_Value = value;
                m_ExpiresUtc = DateTime.UtcNow + m_Expiration;
            }
        }
    }

    /// <summary>Keeps nothing.</summary>
    public class NullCache<T> : ICache<T>
    {
        public bool TryGet(string key, out T value)
        {
            value = default;
            return false;
        }

        public void Set(string key, T value)
        {
        }
    }
}
