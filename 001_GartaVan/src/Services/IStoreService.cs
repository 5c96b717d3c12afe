/*
 * Declares a single OpenStore call with no arguments and no result.
 */
namespace GartaVan.Services
{
    public interface IStoreService
    {
        void OpenStore();
    }
}
