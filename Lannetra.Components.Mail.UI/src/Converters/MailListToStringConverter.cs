/*
 * Converts between an array of mail addresses and one semicolon-separated string for a WPF
 * binding, in both directions. Any other input type returns Binding.DoNothing, so the binding
 * makes no change.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Lannetra.Components.Mail.Shared.Implementations;

namespace Lannetra.Components.Mail.UI.Converters
{
    public class MailListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Shared.Interface.IMailAddress[] mailAddressList)
            {
                // Each address is written through its own ToString, so an empty array gives an
                // empty string.
                return string.Join(";", mailAddressList.Select(ma => ma.ToString()));
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string stringList)
            {
                // RemoveEmptyEntries drops the blank pieces from doubled or trailing semicolons,
                // so "a;;b;" gives two addresses. The pieces are not trimmed.
                return stringList.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries)
                                 .Select(s => new MailAddress(s)).ToArray();
            }
            return Binding.DoNothing;
        }
    }
}
