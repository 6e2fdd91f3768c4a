using System.Globalization;
using System.Windows.Data;
using LORRIVEX.EcoLockConfigurator.OneDriveConnector;

namespace LORRIVEX.EcoLockConfigurator.View.Converters;

/// <summary>
/// Shows the help text of a configuration property from the help texts synced into the firmware
/// library; no text for an id without one.
/// </summary>
public class HelpIdToTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is int helpId && FileAccessService.ConfigurationDescriptionByHelpId.TryGetValue(helpId, out string text) ? text : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
