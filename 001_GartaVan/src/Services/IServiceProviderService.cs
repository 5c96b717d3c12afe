/*
 * Declares one asynchronous lookup that returns a ServiceProvidersModel for a given order DTO.
 */
using System.Threading.Tasks;
using GartaVan.DTO;
using GartaVan.Model;

namespace GartaVan.Services {
    public interface IServiceProviderService
    {
        Task<ServiceProvidersModel> GetServiceProvidersAsync(OrderDTO order);
    }
}
