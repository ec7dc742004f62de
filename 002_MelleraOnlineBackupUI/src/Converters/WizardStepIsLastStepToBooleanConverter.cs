/*
 * Tells a WPF binding whether a wizard step value is the last member of the enum T. It parses the
 * bound value's text as T and compares it with the final entry of Enum.GetValues. The subclasses
 * fix T to the setup and delete wizard step enums.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Mellera.OnlineBackup.UI.Converters
{
    public abstract class WizardStepIsLastStepToBooleanConverter<T> : IValueConverter
        where T : struct, IConvertible
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            T step = ConvertObjectToWizardStep(value);
            // Enum.GetValues orders members by underlying value, so the last step is the one with
            // the highest number, not necessarily the last one declared.
            List<T> steps = Enum.GetValues(typeof(T)).Cast<T>().ToList();
            T lastStep = ConvertObjectToWizardStep(steps.Last());

            bool convertLastToVisible = false;
            bool isLastStepVisible = lastStep.Equals(step);

            // A parameter that parses as true inverts the result; false leaves it as it is.
            if ((parameter is not null) && bool.TryParse(parameter.ToString(), out convertLastToVisible) && convertLastToVisible)
            {
                isLastStepVisible = !isLastStepVisible;
            }

            return isLastStepVisible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion works one way only, so bindings using it must not write back.
            throw new NotSupportedException();
        }

        private T ConvertObjectToWizardStep(object value)
        {
            // Enum.Parse accepts a member name or a numeric string, so both bind the same way.
            // Text that matches neither makes it throw, and so does a null value.
            return (T)Enum.Parse(typeof(T), value.ToString());
        }
    }

    public class SetupWizardStepIsLastStepToBooleanConverter : WizardStepIsLastStepToBooleanConverter<ViewModels.SetupWizardViewModel.WizardStep>
    {
    }

    public class DeleteWizardStepIsLastStepToBooleanConverter : WizardStepIsLastStepToBooleanConverter<ViewModels.DeleteWizardViewModel.WizardStep>
    {
    }
}
