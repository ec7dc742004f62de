/*
 * Exposes the branding colors of a configuration helper as instance properties that XAML can bind
 * to, while the helper itself lives in one static field shared by every instance. Load must run
 * before any color is read, or the getters throw. In the designer, the static constructor loads a
 * "Dev" configuration so previews have colors.
 */
using Mellera.OnlineBackup.Common.Interfaces;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Mellera.OnlineBackup.Common.Helpers;

namespace Mellera.OnlineBackup.CommonUI.Helpers
{
    public class ConfigurationHelperWrapper
    {
        static ConfigurationHelperWrapper()
        {
            if (IsInDesignTime())
            {
                Load(new ConfigurationHelper("Dev"));
            }
        }

        /// <summary>
        /// Shared by all instances; the most recent Load call wins.
        /// </summary>
        private static IConfigurationHelper m_ConfigurationHelper;

        public static void Load(IConfigurationHelper configurationHelper)
        {
            m_ConfigurationHelper = configurationHelper;
        }

        public Color LogoBackgroundColor => m_ConfigurationHelper.LogoBackgroundColor;

        public Color MainAreaBackgroundColor => m_ConfigurationHelper.MainAreaBackgroundColor;

        public Color MainAreaForegroundColor => m_ConfigurationHelper.MainAreaForegroundColor;

        public Color MainAreaButtonBackgroundColor => m_ConfigurationHelper.MainAreaButtonBackgroundColor;

        public Color MainAreaButtonForegroundColor => m_ConfigurationHelper.MainAreaButtonForegroundColor;

        public Color LowerAreaBackgroundColor => m_ConfigurationHelper.LowerAreaBackgroundColor;

        public Color LowerAreaForegroundColor => m_ConfigurationHelper.LowerAreaForegroundColor;

        public Color LowerAreaButtonBackgroundColor => m_ConfigurationHelper.LowerAreaButtonBackgroundColor;

        public Color LowerAreaButtonForegroundColor => m_ConfigurationHelper.LowerAreaButtonForegroundColor;

        public Color LowerAreaButtonBorderColor => m_ConfigurationHelper.LowerAreaButtonBorderColor;

        public Color ProgressBarForegroundColor => m_ConfigurationHelper.ProgressBarForegroundColor;

        private static bool IsInDesignTime()
        {
            // Checks design mode without needing an element in the visual tree.
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }
    }
}
