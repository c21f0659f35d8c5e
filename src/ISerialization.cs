/*
 * Defines a contract with one parameterless Save method that returns nothing.
 */
namespace UnderGradFlash
{
    public interface ISerialization
    {
        void Save();
    }
}
