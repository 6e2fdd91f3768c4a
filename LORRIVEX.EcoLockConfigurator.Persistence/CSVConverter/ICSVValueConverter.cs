/*
 * The contract every CSV converter fills: turn any value into cell text.
 */
namespace LORRIVEX.EcoLockConfigurator.Persistence.CSVConverter;

public interface ICSVValueConverter
{
    public string Convert(object value);
}
