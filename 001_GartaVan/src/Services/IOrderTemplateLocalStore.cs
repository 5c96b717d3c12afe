/*
 * Declares local storage for order templates: insert from an OrderTemplate, read back and delete
 * as OrderTemplateRealm, plus Init.
 */
using System.Collections.Generic;
using GartaVan.Model;
using GartaVan.Realms;

namespace GartaVan.Services {
    public interface IOrderTemplateLocalStore {
        void Delete(OrderTemplateRealm orderTemplateRealm);
        IEnumerable<OrderTemplateRealm> GetAllAsRealms();
        void Init();
        void Insert(OrderTemplate template);
    }
}
