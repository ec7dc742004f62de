/*
 * Resolves branding-aware text, images, icons and icon URIs for derived resource classes. Each
 * lookup reads first from a resource manager built on the configured branding assembly, then, for
 * strings, falls back to the manager for this library's own resources. Both managers, the branding
 * assembly name and the version string are cached in static fields on first use.
 * ConfigurationHelper must be assigned before any lookup, except in the designer, where the static
 * constructor supplies "Dev" helpers.
 */
using System;
using System.Text;
using System.Reflection;
using System.Resources;
using System.Windows;
using log4net;
using System.ComponentModel;
using Mellera.OnlineBackup.BaseResources.Resources;
using Mellera.OnlineBackup.Common.Interfaces;
using Mellera.OnlineBackup.Common.Helpers;

namespace Mellera.OnlineBackup.BaseResources
{
    /// <summary>
    /// Derived classes expose typed resources through these protected static lookups; all state is
    /// shared across every subclass.
    /// </summary>
    public abstract class ResourceHelper
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static volatile ResourceManager m_BrandingResourceManager = null;
        private static volatile ResourceManager m_ApplicationResourceManager = null;
        private static String m_BrandingAssemblyName = null;
        private static String m_Version = null;
        public static IConfigurationHelper ConfigurationHelper { get; set; }
        public static IApplicationHelper ApplicationHelper { get; set; }

        /// <summary>
        /// Only the designer gets default helpers; at run time both properties stay null until the
        /// host sets them.
        /// </summary>
        static ResourceHelper()
        {
            if (IsInDesignTime())
            {
                ConfigurationHelper = new ConfigurationHelper("Dev");
                ApplicationHelper = new ApplicationHelper(ConfigurationHelper);
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the named resource is not an image, and returns null if
        /// it is absent.
        /// </summary>
        protected static System.Drawing.Image GetBrandingImage(string name)
        {
            return ((System.Drawing.Image)GetBrandingResourceManager().GetObject(name));
        }

        protected static System.Drawing.Image GetApplicationImage(string name)
        {
            return ((System.Drawing.Image)GetApplicationResourceManager().GetObject(name));
        }

        protected static System.Drawing.Icon GetIcon(string name)
        {
            return ((System.Drawing.Icon)GetBrandingResourceManager().GetObject(name));
        }

        protected static Uri GetIconUri(string resource)
        {
            if (m_BrandingAssemblyName == null)
                m_BrandingAssemblyName = ConfigurationHelper.ResourceAssembly.GetName().Name;

            return new Uri(String.Format("pack://application:,,,/{0};Component/Resources/{1}.ico", m_BrandingAssemblyName, resource));
        }

        /// <summary>
        /// A missing key makes GetResourceString return null, so the first Replace throws, and the
        /// catch turns that, or an unset ConfigurationHelper, into "###".
        /// </summary>
        protected static String GetPhrase(string key)
        {
            String phrase = null;

            try
            {
                phrase = GetResourceString(key);
                // Placeholder values come from resources or configuration; a null replacement
                // value simply removes the placeholder from the text.
                phrase = phrase.Replace("%homesyncfoldername%", GetResourceString("SyncFolderName_Home"));
                phrase = phrase.Replace("%teamsyncfoldername%", GetResourceString("SyncFolderName_Team"));
                phrase = phrase.Replace("%producthome%", GetResourceString("Product_Home"));
                phrase = phrase.Replace("%productteam%", GetResourceString("Product_Team"));
                phrase = phrase.Replace("%companyname%", ConfigurationHelper.CompanyName);
                phrase = phrase.Replace("%fullproductname%", ConfigurationHelper.FullProductName);
                phrase = phrase.Replace("%productname%", ConfigurationHelper.ProductName);
                phrase = phrase.Replace("%copyrightholder%", ConfigurationHelper.CopyrightHolder);
                // The year comes from the local clock on each call, so it is never cached.
                phrase = phrase.Replace("%year%", DateTime.Now.Year.ToString());
                phrase = phrase.Replace("%version%", Version);
                phrase = phrase.Replace("%website%", ConfigurationHelper.Website);

            }
            catch(Exception exception)
            {
                logger.Error(exception);
                phrase = "###";
            }

            return phrase;
        }

        /// <summary>
        /// An empty branding string counts as missing, so the base library's text is used instead.
        /// </summary>
        private static string GetResourceString(string key)
        {
            var value = string.Empty;
            if(GetBrandingResourceManager() != null)
            {
                value = GetBrandingResourceManager().GetString(key);
            }
            if(string.IsNullOrEmpty(value))
            {
                value = GetApplicationResourceManager().GetString(key);
            }
            return value;
        }

        private static ResourceManager GetBrandingResourceManager()
        {
            // Created on first call and reused afterwards; the configured assembly is read only at
            // that point, so later changes to ConfigurationHelper.ResourceAssembly have no effect.
            if (m_BrandingResourceManager == null)
            {
                Assembly brandingAssembly = ConfigurationHelper.ResourceAssembly;
                // The base name is built from the branding assembly's simple name, e.g. an
                // assembly named "Acme" is read as "Mellera.Acme.Resource".
                m_BrandingResourceManager = new ResourceManager(String.Format("Mellera.{0}.Resource", brandingAssembly.GetName().Name), brandingAssembly);
            }

            return m_BrandingResourceManager;
        }

        private static ResourceManager GetApplicationResourceManager()
        {
            if (m_ApplicationResourceManager == null)
            {
                m_ApplicationResourceManager = new ResourceManager("Mellera.OnlineBackup.BaseResources.Resources.Resource", typeof(Resource).Assembly);
            }

            return m_ApplicationResourceManager;
        }

        private static String Version
        {
            // Reports this library's own assembly version, formatted as four dot-separated
            // numbers.
            get { if (m_Version == null)m_Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(); return m_Version; }
        }

        private static bool IsInDesignTime()
        {
            // A fresh DependencyObject is enough to query the designer flag without needing a UI
            // element.
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

    }
}
