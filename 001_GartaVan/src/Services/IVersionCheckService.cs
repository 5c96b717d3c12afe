/*
 * Declares a single synchronous check, CheckIfLatestVersion, whose answer is a bool.
 */
namespace GartaVan.Services {
    public interface IVersionCheckService {
        bool CheckIfLatestVersion();
    }
}
