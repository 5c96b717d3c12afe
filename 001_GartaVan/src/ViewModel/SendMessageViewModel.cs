/*
 * Lets the user send a short text to the driver of the current order. The command posts it through
 * the order server API with the current user id and the order id held by the order-state service.
 * On acceptance it pops the page, shows a success toast and restores the placeholder text. The
 * placeholder doubles as the empty state: CanSend treats it like blank text, and the Message
 * setter re-checks the command after every edit.
 */
using AutoMapper;
using Plugin.InputKit.Shared.Controls;
using Polly;
using System;
using System.Data.Common;
using System.Linq;

using Realms;
using System.Windows.Input;
using GartaVan.Interfaces;
using GartaVan.Services;
using Xamarin.Forms;
using Plugin.Toasts;

namespace GartaVan.ViewModel
{
    public class SendMessageViewModel : BaseViewModel
    {
        private readonly IOrderServerApi orderServerApi;
        private readonly OrderStateService orderStateService;
        private ICommand sendMessageCommand;
        private string message;

        public SendMessageViewModel(IOrderServerApi orderServerApi, OrderStateService orderStateService)
        {
            this.orderServerApi = orderServerApi;
            this.orderStateService = orderStateService;
            Title = App.AppTitle;

            SendMessageCommand = new Command(async () =>
            {

                // IsBusy stops a second send while the first is awaited; it is cleared at the end
                // whichever branch ran.
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;

                if (App.Connectivity.IsConnected)
                {
                    // Caps the text at 500 characters, so a 620-character message sends only its
                    // first 500.
                    var accepted = await this.orderServerApi.PostMessageToDriver(App.User.Id, this.orderStateService.CurrentOrder.Id, Message.Substring(0,Math.Min(message.Length,500)));
                    if (accepted == false)
                    {
                        await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("CouldNotSendMessageTitle"), "", TimeSpan.FromSeconds(5));
                    }
                    else
                    {

                        await Navigation.PopAsync(true);

                        await App.Notificator.Notify(ToastNotificationType.Success, L10n.Localize("MessageSentToDriver"), "", TimeSpan.FromSeconds(5));
                        
                        // Restoring the placeholder disables the command again through the Message
                        // setter and CanSend.
                        Message = L10n.Localize("SendMessagePlaceholder");

                    }
                }
                else
                {
                    await App.Notificator.Notify(ToastNotificationType.Error, L10n.Localize("CouldNotSendMessageTitle"), "", TimeSpan.FromSeconds(5));
                }
                IsBusy = false;
            }, CanSend);

            // Set after the command exists, because the Message setter casts SendMessageCommand
            // and calls ChangeCanExecute on it.
            Message = L10n.Localize("SendMessagePlaceholder");
         

        }


        public ICommand SendMessageCommand
        {
            get { return sendMessageCommand; }
            set
            {
                if (object.Equals(sendMessageCommand, value))
                {
                    return;
                }

                sendMessageCommand = value;
                OnPropertyChanged("SendMessageCommand");
            }
        }

        public bool CanSend()
        {
            if (IsBusy) return false;

            // Placeholder text counts as empty, so the untouched field can't be sent; the match is
            // against the localized string and must be exact.
            if (string.IsNullOrWhiteSpace(Message) || Message == L10n.Localize("SendMessagePlaceholder"))
                return false;

            return true;
        }


        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal))
                {
                    return;
                }

                message = value;
                OnPropertyChanged("Message");
                ((Command)SendMessageCommand).ChangeCanExecute();
            }
        }



    }
}
