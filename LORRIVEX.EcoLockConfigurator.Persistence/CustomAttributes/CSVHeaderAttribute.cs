/*
 * Tags a property, at most once and not inherited, with a CSV header name and a BasicData flag.
 */
namespace LORRIVEX.EcoLockConfigurator.Persistence.CustomAttributes;

[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
public class CSVHeaderAttribute : Attribute
{
    public string Name { get; set; }

    public bool BasicData { get; set; }
}
