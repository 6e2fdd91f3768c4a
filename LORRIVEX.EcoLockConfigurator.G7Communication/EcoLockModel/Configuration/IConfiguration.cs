/*
 * Contract for configuration models: equality and hashing, plus a hash that leaves out the values.
 */
namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockModel.Configuration
{
    public interface IConfiguration
    {
        bool Equals(object obj);
        int GetHashCode();
        int GetHashCodeWithoutValues();
    }
}
