/*
 * A service contract with a single parameterless Initialize call.
 */
namespace GartaVan.Interfaces
{
    public interface IInitializationService
    {
        void Initialize();
    }
}
