using R = Realms;

// This file is auto-generated. Do not modify it as any changes will be overwritten
// To customize the code generation set the `RealmNamespace` and `FullNamespace` as MSBuild properties.

// The following code is needed on platforms that don't support blittable types (most notably - Xamarin).
// We need to provide the native schema by wire-up `Init()` into our `AppDomain.DomainUnload` event.
// For this to happen when loading the assembly, we need to invoke a method in this assembly. To achieve
// this we use MCS's support for creating a module initializer.
// Read more at: https://github.com/realm/realm-dotnet#xamarin
internal class RealmModuleInitializer
{
    public static void Initialize()
    {
        R::Schema.RealmSchema.AddDefaultTypes(new []
        {
            typeof(GartaVan.Realms.AddressRealm),
            typeof(GartaVan.Realms.CarTypeOptionRealm),
            typeof(GartaVan.Realms.NotificationRealm),
            typeof(GartaVan.Realms.OrderRealm),
            typeof(GartaVan.Realms.OrderReceiptRealm),
            typeof(GartaVan.Realms.OrderSummaryRealm),
            typeof(GartaVan.Realms.OrderTemplateRealm),
            typeof(GartaVan.Realms.PaymentInstrumentRealm),
            typeof(GartaVan.Realms.TaxiOrderStatusInfoRealm),
            typeof(GartaVan.Realms.UserRealm),
        });
    }
}
