/*
 * Checks a one-time code typed into txtOTP against the shipment's stored OTP in a modal page; on a
 * match it marks the shipment as supplied, closes the modal and then raises the shipment's change
 * notification.
 */
using Runner.Dispatch.Lannevel.Helpers;
using Runner.Dispatch.Lannevel.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPPage : ContentPage
    {
        public Shipment shipment { get; set; }
        public OTPPage(Shipment shipment)
        {
            this.shipment = shipment;
            InitializeComponent();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private async void btnOK_Clicked(object sender, EventArgs e)
        {
            try
            {
                // If either the stored code or the typed text is empty, nothing happens and the
                // page stays open.
                if (string.IsNullOrEmpty(shipment.OTP) || string.IsNullOrEmpty(txtOTP.Text))
                {
                    return;
                }
                if (shipment.OTP == txtOTP.Text)
                {
                    shipment.IsSuppliedOTP = true;
                    await Navigation.PopModalAsync();

                    // This runs only after the modal pop finishes, so listeners react once the
                    // page is gone.
                    shipment.OnDataChanged(shipment, new EventArgs());
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
