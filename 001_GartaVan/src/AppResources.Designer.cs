namespace GartaVan {
    using System.Reflection;
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("GartaVan.AppResources", typeof(AppResources).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        internal static string AboutUserAccountRemoved {
            get {
                return ResourceManager.GetString("AboutUserAccountRemoved", resourceCulture);
            }
        }
        
        internal static string AboutUserAccountRemovedTitle {
            get {
                return ResourceManager.GetString("AboutUserAccountRemovedTitle", resourceCulture);
            }
        }
        
        internal static string AcceptTerms {
            get {
                return ResourceManager.GetString("AcceptTerms", resourceCulture);
            }
        }
        
        internal static string AddNewTaxiCardLabel {
            get {
                return ResourceManager.GetString("AddNewTaxiCardLabel", resourceCulture);
            }
        }
        
        internal static string AddNotesLabel {
            get {
                return ResourceManager.GetString("AddNotesLabel", resourceCulture);
            }
        }
        
        internal static string AddNotesPlaceHolder {
            get {
                return ResourceManager.GetString("AddNotesPlaceHolder", resourceCulture);
            }
        }
        
        internal static string Address {
            get {
                return ResourceManager.GetString("Address", resourceCulture);
            }
        }
        
        internal static string AddressBook {
            get {
                return ResourceManager.GetString("AddressBook", resourceCulture);
            }
        }
        
        internal static string AddressFavoritesButton {
            get {
                return ResourceManager.GetString("AddressFavoritesButton", resourceCulture);
            }
        }
        
        internal static string AddressLabel {
            get {
                return ResourceManager.GetString("AddressLabel", resourceCulture);
            }
        }
        
        internal static string AddressRecentButton {
            get {
                return ResourceManager.GetString("AddressRecentButton", resourceCulture);
            }
        }
        
        internal static string AddressTemplatesButton {
            get {
                return ResourceManager.GetString("AddressTemplatesButton", resourceCulture);
            }
        }

        internal static string AddressTemporalValidationErrorDescription {
            get {
                return ResourceManager.GetString("AddressTemporalValidationErrorDescription", resourceCulture);
            }
        }
        
        internal static string AddressValidationError {
            get {
                return ResourceManager.GetString("AddressValidationError", resourceCulture);
            }
        }
        
        internal static string AddressValidationErrorDescription {
            get {
                return ResourceManager.GetString("AddressValidationErrorDescription", resourceCulture);
            }
        }
        
        internal static string AddTaxiCardButton {
            get {
                return ResourceManager.GetString("AddTaxiCardButton", resourceCulture);
            }
        }
        
        internal static string AppDescription {
            get {
                return ResourceManager.GetString("AppDescription", resourceCulture);
            }
        }
        
        internal static string ArrivalTime {
            get {
                return ResourceManager.GetString("ArrivalTime", resourceCulture);
            }
        }
        
        internal static string ArrivalTimeUnknown {
            get {
                return ResourceManager.GetString("ArrivalTimeUnknown", resourceCulture);
            }
        }
        
        internal static string AtCustomer {
            get {
                return ResourceManager.GetString("AtCustomer", resourceCulture);
            }
        }
        
        internal static string BookATaxiNotification {
            get {
                return ResourceManager.GetString("BookATaxiNotification", resourceCulture);
            }
        }
        
        internal static string BookForLaterSetPickupDate {
            get {
                return ResourceManager.GetString("BookForLaterSetPickupDate", resourceCulture);
            }
        }
        
        internal static string BookForLaterSetPickupDateLabel {
            get {
                return ResourceManager.GetString("BookForLaterSetPickupDateLabel", resourceCulture);
            }
        }
        
        internal static string BookForLaterSetPickupTime {
            get {
                return ResourceManager.GetString("BookForLaterSetPickupTime", resourceCulture);
            }
        }
        
        internal static string BookForLaterSetPickupTimeLabel {
            get {
                return ResourceManager.GetString("BookForLaterSetPickupTimeLabel", resourceCulture);
            }
        }
        
        internal static string BookForLaterTitleLabel {
            get {
                return ResourceManager.GetString("BookForLaterTitleLabel", resourceCulture);
            }
        }
        
        internal static string CancelDidntSucceedSubText {
            get {
                return ResourceManager.GetString("CancelDidntSucceedSubText", resourceCulture);
            }
        }
        
        internal static string Canceled {
            get {
                return ResourceManager.GetString("Canceled", resourceCulture);
            }
        }
        
        internal static string CancelNewOrderButtonText {
            get {
                return ResourceManager.GetString("CancelNewOrderButtonText", resourceCulture);
            }
        }
        
        internal static string Car {
            get {
                return ResourceManager.GetString("Car", resourceCulture);
            }
        }
        
        internal static string CarAtCustomerText {
            get {
                return ResourceManager.GetString("CarAtCustomerText", resourceCulture);
            }
        }
        
        internal static string CarAtCustomerTitle {
            get {
                return ResourceManager.GetString("CarAtCustomerTitle", resourceCulture);
            }
        }
        
        internal static string CarTypeDescriptionAny {
            get {
                return ResourceManager.GetString("CarTypeDescriptionAny", resourceCulture);
            }
        }
        
        internal static string CarTypeDescriptionCombi {
            get {
                return ResourceManager.GetString("CarTypeDescriptionCombi", resourceCulture);
            }
        }
        
        internal static string CarTypeDescriptionMinibus {
            get {
                return ResourceManager.GetString("CarTypeDescriptionMinibus", resourceCulture);
            }
        }
        
        internal static string CarTypeDescriptionSedan {
            get {
                return ResourceManager.GetString("CarTypeDescriptionSedan", resourceCulture);
            }
        }
        
        internal static string CarTypeNameAny {
            get {
                return ResourceManager.GetString("CarTypeNameAny", resourceCulture);
            }
        }
        
        internal static string CarTypeNameCombi {
            get {
                return ResourceManager.GetString("CarTypeNameCombi", resourceCulture);
            }
        }
        
        internal static string CarTypeNameMinibus {
            get {
                return ResourceManager.GetString("CarTypeNameMinibus", resourceCulture);
            }
        }
        
        internal static string CarTypeNameSedan {
            get {
                return ResourceManager.GetString("CarTypeNameSedan", resourceCulture);
            }
        }
        
        internal static string ChangePaymentinstrument {
            get {
                return ResourceManager.GetString("ChangePaymentinstrument", resourceCulture);
            }
        }
        
        internal static string CheckPin {
            get {
                return ResourceManager.GetString("CheckPin", resourceCulture);
            }
        }
        
        internal static string ChooseCarInfoLabel {
            get {
                return ResourceManager.GetString("ChooseCarInfoLabel", resourceCulture);
            }
        }
        
        internal static string ChooseCarTitleLabel {
            get {
                return ResourceManager.GetString("ChooseCarTitleLabel", resourceCulture);
            }
        }
        
        internal static string ChoosePassengerNrTitleLabel {
            get {
                return ResourceManager.GetString("ChoosePassengerNrTitleLabel", resourceCulture);
            }
        }
        
        internal static string ChoosePassengerPickerLabel {
            get {
                return ResourceManager.GetString("ChoosePassengerPickerLabel", resourceCulture);
            }
        }
        
        internal static string ChoosePaymentTitleLabel {
            get {
                return ResourceManager.GetString("ChoosePaymentTitleLabel", resourceCulture);
            }
        }
        
        internal static string CloseTerms {
            get {
                return ResourceManager.GetString("CloseTerms", resourceCulture);
            }
        }
        
        internal static string Company {
            get {
                return ResourceManager.GetString("Company", resourceCulture);
            }
        }
        
        internal static string Configuration {
            get {
                return ResourceManager.GetString("Configuration", resourceCulture);
            }
        }
        
        internal static string ConfigurationAllowEmailReceipt {
            get {
                return ResourceManager.GetString("ConfigurationAllowEmailReceipt", resourceCulture);
            }
        }
        
        internal static string ConfigurationAllowPhoneNumberSend {
            get {
                return ResourceManager.GetString("ConfigurationAllowPhoneNumberSend", resourceCulture);
            }
        }
        
        internal static string ConfigurationAllowPush {
            get {
                return ResourceManager.GetString("ConfigurationAllowPush", resourceCulture);
            }
        }
        
        internal static string ConfirmationButton {
            get {
                return ResourceManager.GetString("ConfirmationButton", resourceCulture);
            }
        }
        
        internal static string ConfirmationCodeDescription {
            get {
                return ResourceManager.GetString("ConfirmationCodeDescription", resourceCulture);
            }
        }
        
        internal static string ConfirmationCodeExplanation {
            get {
                return ResourceManager.GetString("ConfirmationCodeExplanation", resourceCulture);
            }
        }
        
        internal static string ConfirmationCodeLabel {
            get {
                return ResourceManager.GetString("ConfirmationCodeLabel", resourceCulture);
            }
        }
        
        internal static string ConfirmNewOrderButtonText {
            get {
                return ResourceManager.GetString("ConfirmNewOrderButtonText", resourceCulture);
            }
        }
        
        internal static string ConfirmNewOrderSubText {
            get {
                return ResourceManager.GetString("ConfirmNewOrderSubText", resourceCulture);
            }
        }
        
        internal static string ConfirmNewOrderText {
            get {
                return ResourceManager.GetString("ConfirmNewOrderText", resourceCulture);
            }
        }
        
        internal static string Connectionproblem {
            get {
                return ResourceManager.GetString("Connectionproblem", resourceCulture);
            }
        }
        
        internal static string ConnectionProblemsSubText {
            get {
                return ResourceManager.GetString("ConnectionProblemsSubText", resourceCulture);
            }
        }
        
        internal static string ConnectionProblemsText {
            get {
                return ResourceManager.GetString("ConnectionProblemsText", resourceCulture);
            }
        }
        
        internal static string CostEstimationText {
            get {
                return ResourceManager.GetString("CostEstimationText", resourceCulture);
            }
        }
        
        internal static string CostEstimationTitle {
            get {
                return ResourceManager.GetString("CostEstimationTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveCarType {
            get {
                return ResourceManager.GetString("CouldNotSaveCarType", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveCarTypeTitle {
            get {
                return ResourceManager.GetString("CouldNotSaveCarTypeTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveFeedback {
            get {
                return ResourceManager.GetString("CouldNotSaveFeedback", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveFeedbackTitle {
            get {
                return ResourceManager.GetString("CouldNotSaveFeedbackTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveRating {
            get {
                return ResourceManager.GetString("CouldNotSaveRating", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveRatingTitle {
            get {
                return ResourceManager.GetString("CouldNotSaveRatingTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveRemoveAccount {
            get {
                return ResourceManager.GetString("CouldNotSaveRemoveAccount", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveRemoveAccountTitle {
            get {
                return ResourceManager.GetString("CouldNotSaveRemoveAccountTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveTermsOfService {
            get {
                return ResourceManager.GetString("CouldNotSaveTermsOfService", resourceCulture);
            }
        }
        
        internal static string CouldNotSaveTermsOfServiceTitle {
            get {
                return ResourceManager.GetString("CouldNotSaveTermsOfServiceTitle", resourceCulture);
            }
        }
        
        internal static string CouldNotSendMessageTitle {
            get {
                return ResourceManager.GetString("CouldNotSendMessageTitle", resourceCulture);
            }
        }
        
        internal static string CustomerIn {
            get {
                return ResourceManager.GetString("CustomerIn", resourceCulture);
            }
        }
        
        internal static string CustomerOut {
            get {
                return ResourceManager.GetString("CustomerOut", resourceCulture);
            }
        }
        
        internal static string DBerror {
            get {
                return ResourceManager.GetString("DBerror", resourceCulture);
            }
        }
        
        internal static string DBerrorTitle {
            get {
                return ResourceManager.GetString("DBerrorTitle", resourceCulture);
            }
        }
        
        internal static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        internal static string DestinationAddressPinLabel {
            get {
                return ResourceManager.GetString("DestinationAddressPinLabel", resourceCulture);
            }
        }
        
        internal static string DestinationMissingValidationErrorDescription {
            get {
                return ResourceManager.GetString("DestinationMissingValidationErrorDescription", resourceCulture);
            }
        }
        
        internal static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }
        
        internal static string DetailsNotAvailable {
            get {
                return ResourceManager.GetString("DetailsNotAvailable", resourceCulture);
            }
        }
        
        internal static string DriverRate {
            get {
                return ResourceManager.GetString("DriverRate", resourceCulture);
            }
        }
        
        internal static string EmailLabel {
            get {
                return ResourceManager.GetString("EmailLabel", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ExpirationLabel {
            get {
                return ResourceManager.GetString("ExpirationLabel", resourceCulture);
            }
        }
        
        internal static string Feedback {
            get {
                return ResourceManager.GetString("Feedback", resourceCulture);
            }
        }
        
        internal static string Feedbackinfo {
            get {
                return ResourceManager.GetString("Feedbackinfo", resourceCulture);
            }
        }
        
        internal static string FeedbackPlaceholder {
            get {
                return ResourceManager.GetString("FeedbackPlaceholder", resourceCulture);
            }
        }
        
        internal static string FeedbackThankYou {
            get {
                return ResourceManager.GetString("FeedbackThankYou", resourceCulture);
            }
        }
        
        internal static string FeedbackThankYouTitle {
            get {
                return ResourceManager.GetString("FeedbackThankYouTitle", resourceCulture);
            }
        }
        
        internal static string ForceUpdateButtonText {
            get {
                return ResourceManager.GetString("ForceUpdateButtonText", resourceCulture);
            }
        }
        
        internal static string ForceUpdateDisclaimer {
            get {
                return ResourceManager.GetString("ForceUpdateDisclaimer", resourceCulture);
            }
        }
        
        internal static string ForceUpdateLabel {
            get {
                return ResourceManager.GetString("ForceUpdateLabel", resourceCulture);
            }
        }
        
        internal static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        internal static string GenericOrderValidationError {
            get {
                return ResourceManager.GetString("GenericOrderValidationError", resourceCulture);
            }
        }
        
        internal static string IncorrectPin {
            get {
                return ResourceManager.GetString("IncorrectPin", resourceCulture);
            }
        }
        
        internal static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        internal static string InvalidAddress {
            get {
                return ResourceManager.GetString("InvalidAddress", resourceCulture);
            }
        }
        
        internal static string InvalidPaymentInstrument {
            get {
                return ResourceManager.GetString("InvalidPaymentInstrument", resourceCulture);
            }
        }
        
        internal static string InvalidZone {
            get {
                return ResourceManager.GetString("InvalidZone", resourceCulture);
            }
        }
        
        internal static string ManagePaymentInstrumentSettings {
            get {
                return ResourceManager.GetString("ManagePaymentInstrumentSettings", resourceCulture);
            }
        }
        
        internal static string MapViewArrivalLabel {
            get {
                return ResourceManager.GetString("MapViewArrivalLabel", resourceCulture);
            }
        }
        
        internal static string MapViewAtCustomerText {
            get {
                return ResourceManager.GetString("MapViewAtCustomerText", resourceCulture);
            }
        }
        
        internal static string MapViewCallTaxiButton {
            get {
                return ResourceManager.GetString("MapViewCallTaxiButton", resourceCulture);
            }
        }
        
        internal static string MapViewCancelOrderButton {
            get {
                return ResourceManager.GetString("MapViewCancelOrderButton", resourceCulture);
            }
        }
        
        internal static string MapViewCarLabel {
            get {
                return ResourceManager.GetString("MapViewCarLabel", resourceCulture);
            }
        }
        
        internal static string MapViewConfirmOrderButton {
            get {
                return ResourceManager.GetString("MapViewConfirmOrderButton", resourceCulture);
            }
        }
        
        internal static string MapViewDescriptionLabel {
            get {
                return ResourceManager.GetString("MapViewDescriptionLabel", resourceCulture);
            }
        }
        
        internal static string MapViewDestinationAddressEntry {
            get {
                return ResourceManager.GetString("MapViewDestinationAddressEntry", resourceCulture);
            }
        }
        
        internal static string MapViewMessageToDriverButton {
            get {
                return ResourceManager.GetString("MapViewMessageToDriverButton", resourceCulture);
            }
        }
        
        internal static string MapViewPickupAddressEntry {
            get {
                return ResourceManager.GetString("MapViewPickupAddressEntry", resourceCulture);
            }
        }
        
        internal static string MessageSentToDriver {
            get {
                return ResourceManager.GetString("MessageSentToDriver", resourceCulture);
            }
        }
        
        internal static string MessageToUserTitle {
            get {
                return ResourceManager.GetString("MessageToUserTitle", resourceCulture);
            }
        }
        
        internal static string NoAddressesLabel {
            get {
                return ResourceManager.GetString("NoAddressesLabel", resourceCulture);
            }
        }
        
        internal static string NoAppPaymentAvailable {
            get {
                return ResourceManager.GetString("NoAppPaymentAvailable", resourceCulture);
            }
        }
        
        internal static string NoApppaymentTitle {
            get {
                return ResourceManager.GetString("NoApppaymentTitle", resourceCulture);
            }
        }
        
        internal static string NoConnectionAvailable {
            get {
                return ResourceManager.GetString("NoConnectionAvailable", resourceCulture);
            }
        }
        
        internal static string NoConnectionTitle {
            get {
                return ResourceManager.GetString("NoConnectionTitle", resourceCulture);
            }
        }
        
        internal static string NoDeviceInformation {
            get {
                return ResourceManager.GetString("NoDeviceInformation", resourceCulture);
            }
        }
        
        internal static string NoDeviceInformationTitle {
            get {
                return ResourceManager.GetString("NoDeviceInformationTitle", resourceCulture);
            }
        }
        
        internal static string NoLocationWarningText {
            get {
                return ResourceManager.GetString("NoLocationWarningText", resourceCulture);
            }
        }
        
        internal static string NoLocationWarningTitle {
            get {
                return ResourceManager.GetString("NoLocationWarningTitle", resourceCulture);
            }
        }
        
        internal static string NoNotificationsLabel {
            get {
                return ResourceManager.GetString("NoNotificationsLabel", resourceCulture);
            }
        }
        
        internal static string NoOrdersLabel {
            get {
                return ResourceManager.GetString("NoOrdersLabel", resourceCulture);
            }
        }
        
        internal static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        internal static string NotSupportedAreaSubText {
            get {
                return ResourceManager.GetString("NotSupportedAreaSubText", resourceCulture);
            }
        }
        
        internal static string NotSupportedAreaText {
            get {
                return ResourceManager.GetString("NotSupportedAreaText", resourceCulture);
            }
        }
        
        internal static string Now {
            get {
                return ResourceManager.GetString("Now", resourceCulture);
            }
        }
        
        internal static string OrderBookedComplimentaryText {
            get {
                return ResourceManager.GetString("OrderBookedComplimentaryText", resourceCulture);
            }
        }
        
        internal static string OrderBookedConfirmationFollowState {
            get {
                return ResourceManager.GetString("OrderBookedConfirmationFollowState", resourceCulture);
            }
        }
        
        internal static string OrderBookedForTitle {
            get {
                return ResourceManager.GetString("OrderBookedForTitle", resourceCulture);
            }
        }
        
        internal static string OrderBookedInfoText {
            get {
                return ResourceManager.GetString("OrderBookedInfoText", resourceCulture);
            }
        }
        
        internal static string OrderCancelDidntSucceedText {
            get {
                return ResourceManager.GetString("OrderCancelDidntSucceedText", resourceCulture);
            }
        }
        
        internal static string OrderCancellationFailed {
            get {
                return ResourceManager.GetString("OrderCancellationFailed", resourceCulture);
            }
        }
        
        internal static string OrderCancelled {
            get {
                return ResourceManager.GetString("OrderCancelled", resourceCulture);
            }
        }
        
        internal static string OrderCarOptionsTitle {
            get {
                return ResourceManager.GetString("OrderCarOptionsTitle", resourceCulture);
            }
        }
        
        internal static string OrderConfirmButton {
            get {
                return ResourceManager.GetString("OrderConfirmButton", resourceCulture);
            }
        }
        
        internal static string OrderDelete {
            get {
                return ResourceManager.GetString("OrderDelete", resourceCulture);
            }
        }
        
        internal static string OrderDeleteDescription {
            get {
                return ResourceManager.GetString("OrderDeleteDescription", resourceCulture);
            }
        }
        
        internal static string OrderDestinationAddressPlaceHolder {
            get {
                return ResourceManager.GetString("OrderDestinationAddressPlaceHolder", resourceCulture);
            }
        }
        
        internal static string OrderEstimateCostDescription {
            get {
                return ResourceManager.GetString("OrderEstimateCostDescription", resourceCulture);
            }
        }
        
        internal static string OrderEstimateCostDescription2 {
            get {
                return ResourceManager.GetString("OrderEstimateCostDescription2", resourceCulture);
            }
        }
        
        internal static string OrderEstimateCostTitle {
            get {
                return ResourceManager.GetString("OrderEstimateCostTitle", resourceCulture);
            }
        }
        
        internal static string OrderHistory {
            get {
                return ResourceManager.GetString("OrderHistory", resourceCulture);
            }
        }
        
        internal static string OrderIsAccepted {
            get {
                return ResourceManager.GetString("OrderIsAccepted", resourceCulture);
            }
        }
        
        internal static string OrderIsCancelled {
            get {
                return ResourceManager.GetString("OrderIsCancelled", resourceCulture);
            }
        }
        
        internal static string OrderIsGointToBeSentToCarSoon {
            get {
                return ResourceManager.GetString("OrderIsGointToBeSentToCarSoon", resourceCulture);
            }
        }
        
        internal static string OrderIsHandled {
            get {
                return ResourceManager.GetString("OrderIsHandled", resourceCulture);
            }
        }
        
        internal static string OrderIsReceived {
            get {
                return ResourceManager.GetString("OrderIsReceived", resourceCulture);
            }
        }
        
        internal static string OrderIsReceivedAsPreBooked {
            get {
                return ResourceManager.GetString("OrderIsReceivedAsPreBooked", resourceCulture);
            }
        }
        
        internal static string OrderIsRejected {
            get {
                return ResourceManager.GetString("OrderIsRejected", resourceCulture);
            }
        }
        
        internal static string OrderIsSent {
            get {
                return ResourceManager.GetString("OrderIsSent", resourceCulture);
            }
        }
        
        internal static string OrderNotesTitle {
            get {
                return ResourceManager.GetString("OrderNotesTitle", resourceCulture);
            }
        }
        
        internal static string OrderPaymentTitle {
            get {
                return ResourceManager.GetString("OrderPaymentTitle", resourceCulture);
            }
        }
        
        internal static string OrderPickupAddressSuffixLabel {
            get {
                return ResourceManager.GetString("OrderPickupAddressSuffixLabel", resourceCulture);
            }
        }
        
        internal static string OrderRef {
            get {
                return ResourceManager.GetString("OrderRef", resourceCulture);
            }
        }
        
        internal static string OrderSaveAsTemplateLabel {
            get {
                return ResourceManager.GetString("OrderSaveAsTemplateLabel", resourceCulture);
            }
        }
        
        internal static string OrderSaveSharingAllowed {
            get {
                return ResourceManager.GetString("OrderSaveSharingAllowed", resourceCulture);
            }
        }
        
        internal static string PayAtTaxi {
            get {
                return ResourceManager.GetString("PayAtTaxi", resourceCulture);
            }
        }
        
        internal static string PaymenInstruments {
            get {
                return ResourceManager.GetString("PaymenInstruments", resourceCulture);
            }
        }
        
        internal static string PaymentCard {
            get {
                return ResourceManager.GetString("PaymentCard", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentBlocked {
            get {
                return ResourceManager.GetString("PaymentInstrumentBlocked", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentBlockedDesc {
            get {
                return ResourceManager.GetString("PaymentInstrumentBlockedDesc", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentBlockedTemporarily {
            get {
                return ResourceManager.GetString("PaymentInstrumentBlockedTemporarily", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentDeleted {
            get {
                return ResourceManager.GetString("PaymentInstrumentDeleted", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentDeletedDesc {
            get {
                return ResourceManager.GetString("PaymentInstrumentDeletedDesc", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentDisabled {
            get {
                return ResourceManager.GetString("PaymentInstrumentDisabled", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentDisabledDesc {
            get {
                return ResourceManager.GetString("PaymentInstrumentDisabledDesc", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentExpired {
            get {
                return ResourceManager.GetString("PaymentInstrumentExpired", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentExpiredDesc {
            get {
                return ResourceManager.GetString("PaymentInstrumentExpiredDesc", resourceCulture);
            }
        }
        
        internal static string PaymentInstrumentHasNoCredit {
            get {
                return ResourceManager.GetString("PaymentInstrumentHasNoCredit", resourceCulture);
            }
        }
        
        internal static string PaymentMethodLabel {
            get {
                return ResourceManager.GetString("PaymentMethodLabel", resourceCulture);
            }
        }
        
        internal static string PaymentoptionsDefaultText {
            get {
                return ResourceManager.GetString("PaymentoptionsDefaultText", resourceCulture);
            }
        }
        
        internal static string PaymentsDisabledInThisZoneValidationErrorDescription {
            get {
                return ResourceManager.GetString("PaymentsDisabledInThisZoneValidationErrorDescription", resourceCulture);
            }
        }
        
        internal static string PaymentSettingsAddPaymentCard {
            get {
                return ResourceManager.GetString("PaymentSettingsAddPaymentCard", resourceCulture);
            }
        }
        
        internal static string PaymentSettingsTaxiCardButton {
            get {
                return ResourceManager.GetString("PaymentSettingsTaxiCardButton", resourceCulture);
            }
        }
        
        internal static string Person {
            get {
                return ResourceManager.GetString("Person", resourceCulture);
            }
        }
        
        internal static string PickerDateFormat {
            get {
                return ResourceManager.GetString("PickerDateFormat", resourceCulture);
            }
        }
        
        internal static string PickerTimeFormat {
            get {
                return ResourceManager.GetString("PickerTimeFormat", resourceCulture);
            }
        }
        
        internal static string PickupAddressPinLabel {
            get {
                return ResourceManager.GetString("PickupAddressPinLabel", resourceCulture);
            }
        }
        
        internal static string PrebookDisclaimer {
            get {
                return ResourceManager.GetString("PrebookDisclaimer", resourceCulture);
            }
        }
        
        internal static string PrebookedNotificationText {
            get {
                return ResourceManager.GetString("PrebookedNotificationText", resourceCulture);
            }
        }
        
        internal static string PrebookedNotificationTitle {
            get {
                return ResourceManager.GetString("PrebookedNotificationTitle", resourceCulture);
            }
        }
        
        internal static string PressLongToCallDriver {
            get {
                return ResourceManager.GetString("PressLongToCallDriver", resourceCulture);
            }
        }
        
        internal static string PressLongToCancel {
            get {
                return ResourceManager.GetString("PressLongToCancel", resourceCulture);
            }
        }
        
        internal static string Private {
            get {
                return ResourceManager.GetString("Private", resourceCulture);
            }
        }
        
        internal static string PrivateCard {
            get {
                return ResourceManager.GetString("PrivateCard", resourceCulture);
            }
        }
        
        internal static string Receipt {
            get {
                return ResourceManager.GetString("Receipt", resourceCulture);
            }
        }
        
        internal static string ReceiptButtonText {
            get {
                return ResourceManager.GetString("ReceiptButtonText", resourceCulture);
            }
        }
        
        internal static string ReceiptCarNo {
            get {
                return ResourceManager.GetString("ReceiptCarNo", resourceCulture);
            }
        }
        
        internal static string ReceiptDestinationAddress {
            get {
                return ResourceManager.GetString("ReceiptDestinationAddress", resourceCulture);
            }
        }
        
        internal static string ReceiptDuration {
            get {
                return ResourceManager.GetString("ReceiptDuration", resourceCulture);
            }
        }
        
        internal static string ReceiptEndTime {
            get {
                return ResourceManager.GetString("ReceiptEndTime", resourceCulture);
            }
        }
        
        internal static string ReceiptIdLabel {
            get {
                return ResourceManager.GetString("ReceiptIdLabel", resourceCulture);
            }
        }
        
        internal static string ReceiptNotAvailable {
            get {
                return ResourceManager.GetString("ReceiptNotAvailable", resourceCulture);
            }
        }
        
        internal static string ReceiptPickupAddress {
            get {
                return ResourceManager.GetString("ReceiptPickupAddress", resourceCulture);
            }
        }
        
        internal static string ReceiptRate {
            get {
                return ResourceManager.GetString("ReceiptRate", resourceCulture);
            }
        }
        
        internal static string ReceiptReceiptNo {
            get {
                return ResourceManager.GetString("ReceiptReceiptNo", resourceCulture);
            }
        }
        
        internal static string ReceiptStartTime {
            get {
                return ResourceManager.GetString("ReceiptStartTime", resourceCulture);
            }
        }
        
        internal static string ReceiptSum {
            get {
                return ResourceManager.GetString("ReceiptSum", resourceCulture);
            }
        }
        
        internal static string ReceiptTripLength {
            get {
                return ResourceManager.GetString("ReceiptTripLength", resourceCulture);
            }
        }
        
        internal static string ReceiptUrl {
            get {
                return ResourceManager.GetString("ReceiptUrl", resourceCulture);
            }
        }
        
        internal static string RegisterationEmailLabel {
            get {
                return ResourceManager.GetString("RegisterationEmailLabel", resourceCulture);
            }
        }
        
        internal static string RegisterationEmailPlaceholder {
            get {
                return ResourceManager.GetString("RegisterationEmailPlaceholder", resourceCulture);
            }
        }
        
        internal static string RegisterationNameEntryPlaceholder {
            get {
                return ResourceManager.GetString("RegisterationNameEntryPlaceholder", resourceCulture);
            }
        }
        
        internal static string RegisterationNameLabel {
            get {
                return ResourceManager.GetString("RegisterationNameLabel", resourceCulture);
            }
        }
        
        internal static string RegisterationNextButton {
            get {
                return ResourceManager.GetString("RegisterationNextButton", resourceCulture);
            }
        }
        
        internal static string RegisterationPhoneLabel {
            get {
                return ResourceManager.GetString("RegisterationPhoneLabel", resourceCulture);
            }
        }
        
        internal static string RemoveUserAccout {
            get {
                return ResourceManager.GetString("RemoveUserAccout", resourceCulture);
            }
        }
        
        internal static string Route {
            get {
                return ResourceManager.GetString("Route", resourceCulture);
            }
        }

        internal static string RouteNotAvailable {
            get {
                return ResourceManager.GetString("RouteNotAvailable", resourceCulture);
            }
        }
        
        internal static string SaveConfigurationCommand {
            get {
                return ResourceManager.GetString("SaveConfigurationCommand", resourceCulture);
            }
        }
        
        internal static string SaveUserFailed {
            get {
                return ResourceManager.GetString("SaveUserFailed", resourceCulture);
            }
        }
        
        internal static string SaveUserFailedTitle {
            get {
                return ResourceManager.GetString("SaveUserFailedTitle", resourceCulture);
            }
        }
        
        internal static string SearchingForCar {
            get {
                return ResourceManager.GetString("SearchingForCar", resourceCulture);
            }
        }
        
        internal static string SelectPaymentMethod {
            get {
                return ResourceManager.GetString("SelectPaymentMethod", resourceCulture);
            }
        }
        
        internal static string SendFeedback {
            get {
                return ResourceManager.GetString("SendFeedback", resourceCulture);
            }
        }
        
        internal static string SendingOrder {
            get {
                return ResourceManager.GetString("SendingOrder", resourceCulture);
            }
        }
        
        internal static string SendMessage {
            get {
                return ResourceManager.GetString("SendMessage", resourceCulture);
            }
        }
        
        internal static string SendMessageInfo {
            get {
                return ResourceManager.GetString("SendMessageInfo", resourceCulture);
            }
        }
        
        internal static string SendMessagePlaceholder {
            get {
                return ResourceManager.GetString("SendMessagePlaceholder", resourceCulture);
            }
        }
        
        internal static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }
        
        internal static string ShareButton {
            get {
                return ResourceManager.GetString("ShareButton", resourceCulture);
            }
        }
        
        internal static string ShareInfo {
            get {
                return ResourceManager.GetString("ShareInfo", resourceCulture);
            }
        }
        
        internal static string ShareText {
            get {
                return ResourceManager.GetString("ShareText", resourceCulture);
            }
        }
        
        internal static string ShareTitle {
            get {
                return ResourceManager.GetString("ShareTitle", resourceCulture);
            }
        }
        
        internal static string SomethingWrong {
            get {
                return ResourceManager.GetString("SomethingWrong", resourceCulture);
            }
        }
        
        internal static string StartingLoadingMessage {
            get {
                return ResourceManager.GetString("StartingLoadingMessage", resourceCulture);
            }
        }
        
        internal static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        internal static string SystemNotOnline {
            get {
                return ResourceManager.GetString("SystemNotOnline", resourceCulture);
            }
        }
        
        internal static string TaxiCard {
            get {
                return ResourceManager.GetString("TaxiCard", resourceCulture);
            }
        }
        
        internal static string TaxiCardDoesntExist {
            get {
                return ResourceManager.GetString("TaxiCardDoesntExist", resourceCulture);
            }
        }
        
        internal static string TaxiCardExpired {
            get {
                return ResourceManager.GetString("TaxiCardExpired", resourceCulture);
            }
        }
        
        internal static string TaxiCardNumberLabel {
            get {
                return ResourceManager.GetString("TaxiCardNumberLabel", resourceCulture);
            }
        }
        
        internal static string TaxiMeterIsOn {
            get {
                return ResourceManager.GetString("TaxiMeterIsOn", resourceCulture);
            }
        }
        
        internal static string TaxiPinLabel {
            get {
                return ResourceManager.GetString("TaxiPinLabel", resourceCulture);
            }
        }
        
        internal static string TermsOfService {
            get {
                return ResourceManager.GetString("TermsOfService", resourceCulture);
            }
        }
        
        internal static string TermsOfServiceClick {
            get {
                return ResourceManager.GetString("TermsOfServiceClick", resourceCulture);
            }
        }
        
        internal static string TermsOfServiceThankYou {
            get {
                return ResourceManager.GetString("TermsOfServiceThankYou", resourceCulture);
            }
        }
        
        internal static string TermsOfServiceThankYouTitle {
            get {
                return ResourceManager.GetString("TermsOfServiceThankYouTitle", resourceCulture);
            }
        }
        
        internal static string ThankYouBookATaxi {
            get {
                return ResourceManager.GetString("ThankYouBookATaxi", resourceCulture);
            }
        }
        
        internal static string ThankYouNewOrderButtonText {
            get {
                return ResourceManager.GetString("ThankYouNewOrderButtonText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonEnteringToCarWhenOrder {
            get {
                return ResourceManager.GetString("ThankyouReasonEnteringToCarWhenOrder", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonEnteringToCarWhenOrderSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonEnteringToCarWhenOrderSubText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonExitingFromCar {
            get {
                return ResourceManager.GetString("ThankyouReasonExitingFromCar", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonExitingFromCarSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonExitingFromCarSubText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonNormal {
            get {
                return ResourceManager.GetString("ThankyouReasonNormal", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonNormalSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonNormalSubText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonOrderHandled {
            get {
                return ResourceManager.GetString("ThankyouReasonOrderHandled", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonOrderHandledSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonOrderHandledSubText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonOtherProblem {
            get {
                return ResourceManager.GetString("ThankyouReasonOtherProblem", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonOtherProblemSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonOtherProblemSubText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonServerCancelled {
            get {
                return ResourceManager.GetString("ThankyouReasonServerCancelled", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonServerCancelledSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonServerCancelledSubText", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonUserCancelled {
            get {
                return ResourceManager.GetString("ThankyouReasonUserCancelled", resourceCulture);
            }
        }
        
        internal static string ThankyouReasonUserCancelledSubText {
            get {
                return ResourceManager.GetString("ThankyouReasonUserCancelledSubText", resourceCulture);
            }
        }
        
        internal static string ThankYouText {
            get {
                return ResourceManager.GetString("ThankYouText", resourceCulture);
            }
        }
        
        internal static string Timestring {
            get {
                return ResourceManager.GetString("Timestring", resourceCulture);
            }
        }
        
        internal static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        internal static string TransferToPaymentRegisteration {
            get {
                return ResourceManager.GetString("TransferToPaymentRegisteration", resourceCulture);
            }
        }
        
        internal static string UserBlocked {
            get {
                return ResourceManager.GetString("UserBlocked", resourceCulture);
            }
        }
        
        internal static string UserCancelled {
            get {
                return ResourceManager.GetString("UserCancelled", resourceCulture);
            }
        }
        
        internal static string UserConfigurationEmailCannotBeChanged {
            get {
                return ResourceManager.GetString("UserConfigurationEmailCannotBeChanged", resourceCulture);
            }
        }
        
        internal static string UserConfigurationPhoneNumberCannotBeChanged {
            get {
                return ResourceManager.GetString("UserConfigurationPhoneNumberCannotBeChanged", resourceCulture);
            }
        }
        
        internal static string UserConfigurationTitle {
            get {
                return ResourceManager.GetString("UserConfigurationTitle", resourceCulture);
            }
        }
        
        internal static string UserDisabled {
            get {
                return ResourceManager.GetString("UserDisabled", resourceCulture);
            }
        }
        
        internal static string UserMenuNewOrder {
            get {
                return ResourceManager.GetString("UserMenuNewOrder", resourceCulture);
            }
        }
        
        internal static string UserSaved {
            get {
                return ResourceManager.GetString("UserSaved", resourceCulture);
            }
        }
        
        internal static string UserSavedTitle {
            get {
                return ResourceManager.GetString("UserSavedTitle", resourceCulture);
            }
        }
        
        internal static string ValidateAddress {
            get {
                return ResourceManager.GetString("ValidateAddress", resourceCulture);
            }
        }
        
        internal static string VersionTitle {
            get {
                return ResourceManager.GetString("VersionTitle", resourceCulture);
            }
        }
        
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        internal static string WelcomeClaimLabel {
            get {
                return ResourceManager.GetString("WelcomeClaimLabel", resourceCulture);
            }
        }
        
        internal static string WelcomeLabel {
            get {
                return ResourceManager.GetString("WelcomeLabel", resourceCulture);
            }
        }
        
        internal static string WelcomeLoginButtonText {
            get {
                return ResourceManager.GetString("WelcomeLoginButtonText", resourceCulture);
            }
        }
        
        internal static string WelcomeRegisterButtonText {
            get {
                return ResourceManager.GetString("WelcomeRegisterButtonText", resourceCulture);
            }
        }
    }
}
