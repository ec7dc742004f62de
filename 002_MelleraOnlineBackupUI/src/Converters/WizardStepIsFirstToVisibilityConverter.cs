/*
 * Sets a control's visibility by whether the bound wizard step is the first or last member of a
 * step enum. A semicolon-separated parameter can flip the result with "reversed" and pick Hidden
 * over Collapsed with "hidden". Concrete subclasses fix the enum to the setup or delete wizard's
 * step type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Mellera.OnlineBackup.CommonUI.Converters;
using Mellera.OnlineBackup.UI.ViewModels;
using Mellera.OnlineBackup.UI.ViewModels.MainViewModelStates;

namespace Mellera.OnlineBackup.UI.Converters
{
    /// <summary>
    /// T is meant to be an enum, and the last step is the member with the highest underlying value.
    /// </summary>
    public abstract class WizardStepIsLastToVisibilityConverter<T> : IValueConverter where T : struct, IConvertible
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is parsed by its ToString text, so either an enum value or its name works.
            // Null throws NullReferenceException, and an unknown name throws ArgumentException.
            var step = ConvertObjectToWizardStep(value);

            // For example, "reversed;hidden" sets both flags. Any other token is ignored, and a
            // null parameter sets neither.
            List<string> parameters = parameter != null ? parameter.ToString().Split(';').ToList() : new List<string>();
            bool isReversed = parameters.Contains("reversed");
            bool isHidden = parameters.Contains("hidden");
            // Enum.GetValues returns members ordered by underlying value, not by declaration
            // order.
            List<T> wizardSteps = Enum.GetValues(typeof(T)).Cast<T>().ToList();

            // The last step with no flags gives Visible, with "reversed" gives Collapsed, and with
            // "reversed;hidden" gives Hidden.
            if (ConvertObjectToWizardStep(wizardSteps.Last()).Equals(step))
            {
                if (isReversed)
                {
                    if (isHidden)
                        return Visibility.Hidden;
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }

            // Any other step with no flags gives Collapsed, with "hidden" gives Hidden, and with
            // "reversed" gives Visible.
            if (isReversed)
                return Visibility.Visible;

            if (isHidden)
                return Visibility.Hidden;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private T ConvertObjectToWizardStep(object value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }
    }

    /// <summary>
    /// Binds the last-step check to the setup wizard's steps.
    /// </summary>
    public class SetupWizardStepIsLastToVisibilityConverter : WizardStepIsLastToVisibilityConverter<SetupWizardViewModel.WizardStep>
    {
    }

    public class DeleteWizardStepIsLastToVisibilityConverter : WizardStepIsLastToVisibilityConverter<DeleteWizardViewModel.WizardStep>
    {
    }

    /// <summary>
    /// Mirror of the last-step converter but tests the lowest-valued member. T carries no
    /// constraint here, yet it must still be an enum, or Enum.GetValues throws ArgumentException at
    /// runtime.
    /// </summary>
    public abstract class WizardStepIsFirstToVisibilityConverter<T> : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var step = ConvertObjectToWizardStep(value);

            List<string> parameters = parameter != null ? parameter.ToString().Split(';').ToList() : new List<string>();
            bool isReversed = parameters.Contains("reversed");
            bool isHidden = parameters.Contains("hidden");
            List<T> wizardSteps = Enum.GetValues(typeof(T)).Cast<T>().ToList();

            // On the first step, a binding with no parameter shows the control, while one with
            // "reversed" collapses it, as on a wizard's Back button.
            if (ConvertObjectToWizardStep(wizardSteps.First()).Equals(step))
            {
                if (isReversed)
                {
                    if (isHidden)
                        return Visibility.Hidden;
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }

            if (isReversed)
                return Visibility.Visible;

            if (isHidden)
                return Visibility.Hidden;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private T ConvertObjectToWizardStep(object value)
        {
            return (T)Enum.Parse(typeof(T), value.ToString());
        }
    }

    /// <summary>
    /// Binds the first-step check to the setup wizard's steps.
    /// </summary>
    public class SetupWizardStepIsFirstToVisibilityConverter : WizardStepIsFirstToVisibilityConverter<SetupWizardViewModel.WizardStep>
    {
    }

    public class DeleteWizardStepIsFirstToVisibilityConverter : WizardStepIsFirstToVisibilityConverter<DeleteWizardViewModel.WizardStep>
    {
    }
}
