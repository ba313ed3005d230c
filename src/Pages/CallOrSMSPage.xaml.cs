/*
 * A page for contacting one phone number by phone call, by SMS built from a chosen template, or by
 * a WhatsApp link. Each attempt is recorded as a CommLog row in Main.DB. The caller sets
 * PhoneNumber and AWB, and the Appearing handler then puts the number into the two labels. The
 * template picker is filled from Main.SMSTemplates, and the message text is taken from the
 * template according to Main.currentLanguage. Calls are logged with CommTypeID 1 and SMSTemplateID
 * 0, SMS with 2 and WhatsApp with 3, both carrying the template's SMSTemplateID.
 */
using System;
using Runner.Dispatch.Lannevel.Shared;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.ViewModels;
using Runner.Dispatch.Lannevel.Resources;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallOrSMSPage : Xamarin.Forms.ContentPage
    {
        /// <summary>
        /// Used as the destination by every contact button and shown in both labels, so it must be
        /// set before the page appears.
        /// </summary>
        public string PhoneNumber { get; set; }
        /// <summary>
        /// Not used here except to be copied into each CommLog row.
        /// </summary>
        public string AWB { get; set; }

        public CallOrSMSPage()
        {
            InitializeComponent();
            pkrSMSTemplate.ItemsSource = Main.SMSTemplates;
            // Each picker entry shows the template property whose name is held in Main.fldName.
            pkrSMSTemplate.ItemDisplayBinding = new Xamarin.Forms.Binding(Main.fldName);
            // The labels are filled on Appearing, not here, because properties set with an object
            // initializer are assigned only after this constructor has run.
            this.Appearing += EventPage_OnAppearing;
        }
        void EventPage_OnAppearing(object sender, EventArgs e)
        {
            lblCall.Text = string.Format(AppResources.CallOrSMSPage_lblCall, PhoneNumber);
            lblSMS.Text = string.Format(AppResources.CallOrSMSPage_lblSMS, PhoneNumber);
        }
        async void BtnSendSMS_Clicked(object sender, EventArgs e)
        {
            // Without a selection, SelectedItem is null and reading the template's text fields
            // below would throw.
            if (pkrSMSTemplate.SelectedIndex < 0)
            {
                await DisplayAlert(AppResources.General_Error, AppResources.CallOrSMSPage_SelectSMS, AppResources.General_OK);
                return;
            }

            var sms = "";
            var template = (SMSTemplate)pkrSMSTemplate.SelectedItem;
            // For "ar" the message comes from fNameA; for any other language it comes from fName.
            if (Main.currentLanguage == "ar")
            {
                sms = template.fNameA;
            }
            else
            {
                sms = template.fName;
            }

            var smsMessenger = CrossMessaging.Current.SmsMessenger;

            try
            {
                // When the device cannot send in the background, the compose screen opens instead.
                if (smsMessenger.CanSendSmsInBackground)
                    smsMessenger.SendSmsInBackground(PhoneNumber, sms);
                else
                    await Main.SendSMSAsync(PhoneNumber, sms);
            }
            catch (Exception)
            {
                // If the first sending path throws, SendSms is tried only when CanSendSms is true;
                // otherwise nothing is sent.
                if (smsMessenger.CanSendSms)
                    smsMessenger.SendSms(PhoneNumber, sms);
            }
            finally
            {
                // Being in finally, this row is written whether or not a send path succeeded.
                var clog = new ViewModels.CommLog
                {
                    AWB = AWB,
                    CommTypeID = 2,
                    SMSTemplateID = template.SMSTemplateID,
                    PhoneNumber = PhoneNumber,
                    TransDate = DateTime.Now,
                    Serial = Main.GetSerial()
                };
                Main.DB.Insert(clog);
            }
        }
        async void BtnPlacePhoneCall_Clicked(object sender, EventArgs e)
        {
            try
            {
                var phoneCallTask = CrossMessaging.Current.PhoneDialer;
                // Uses the messaging plugin's dialer when it reports it can call, and otherwise
                // hands the number to Main.PlacePhoneCall.
                if (phoneCallTask.CanMakePhoneCall)
                    phoneCallTask.MakePhoneCall(PhoneNumber);
                else
                    Main.PlacePhoneCall(PhoneNumber);

                // Reached only if dialing did not throw, so a failed call is shown as an error and
                // not logged.
                var clog = new ViewModels.CommLog
                {
                    AWB = AWB,
                    CommTypeID = 1,
                    SMSTemplateID = 0,
                    PhoneNumber = PhoneNumber,
                    TransDate = DateTime.Now,
                    Serial = Main.GetSerial()
                };
                Main.DB.Insert(clog);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Error, ex.Message, AppResources.General_OK);
            }
        }
        void BtnClose_Clicked(object sender, EventArgs e)
        {
            // Closes the page by popping it from the modal navigation stack.
            Navigation.PopModalAsync();
        }
        async void BtnSendWhatsApp_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (pkrSMSTemplate.SelectedIndex < 0)
                {
                    await DisplayAlert(AppResources.General_Error, AppResources.CallOrSMSPage_SelectSMS, AppResources.General_OK);
                    return;
                }

                var sms = "";
                var template = (SMSTemplate)pkrSMSTemplate.SelectedItem;
                if (Main.currentLanguage == "ar")
                {
                    sms = template.fNameA;
                }
                else
                {
                    sms = template.fName;
                }
                var CountryCode = Main.runnerInfo.CountryCode;
                // A missing or blank country code falls back to "2".
                if (CountryCode == null || string.IsNullOrEmpty(CountryCode) || string.IsNullOrWhiteSpace(CountryCode))
                    CountryCode = "2";

                // The country code and PhoneNumber are joined with no separator, and the message
                // is escaped with Uri.EscapeDataString, so a null text becomes an empty query
                // value.
                await Xamarin.Essentials.Launcher.OpenAsync(new Uri("https://wa.me/" + CountryCode + PhoneNumber + "?text=" + Uri.EscapeDataString(sms ?? "")));
                // The log entry is written only after the launcher returns; if opening the link
                // throws, nothing is logged and the error is shown.
                var clog = new ViewModels.CommLog
                {
                    AWB = AWB,
                    CommTypeID = 3,
                    SMSTemplateID = template.SMSTemplateID,
                    PhoneNumber = PhoneNumber,
                    TransDate = DateTime.Now,
                    Serial = Main.GetSerial()
                };
                Main.DB.Insert(clog);
            }
            catch(Exception ex)
            {
                await DisplayAlert(AppResources.General_Error, ex.Message, AppResources.General_OK);
            }
        }
    }
}
