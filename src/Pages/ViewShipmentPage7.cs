using System;
using System.IO;
using Runner.Dispatch.Lannevel.Resources;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Runner.Dispatch.Lannevel.Pages
{
    /// <summary>
    /// The shipment page for API version 7 companies: ViewShipmentPage plus the proof-of-delivery
    /// picture and the OTP, each asked for only when the shipment requires it.
    /// </summary>
    public class ViewShipmentPage7 : ViewShipmentPage
    {
        private Button btnPODCamera;
        private Button btnPODGallery;
        private Button btnOTP;

        public ViewShipmentPage7(Shipment shipment) : base(shipment)
        {
            btnPODCamera = new Button { Text = AppResources.ShipmentPage_btnPOD_Camera, IsVisible = Shipment.RequirePOD };
            btnPODCamera.Clicked += async (sender, e) => SavePOD(await MediaPicker.CapturePhotoAsync());
            btnPODGallery = new Button { Text = AppResources.ShipmentPage_btnPOD_Gallery, IsVisible = Shipment.RequirePOD };
            btnPODGallery.Clicked += async (sender, e) => SavePOD(await MediaPicker.PickPhotoAsync());
            btnOTP = new Button { Text = AppResources.ShipmentPage_btnOTP, IsVisible = Shipment.RequireOTP };
            btnOTP.Clicked += async (sender, e) => await Navigation.PushModalAsync(new OTPPage(Shipment));

            stckDelivered.Children.Add(btnPODCamera);
            stckDelivered.Children.Add(btnPODGallery);
            stckDelivered.Children.Add(btnOTP);
        }

        /// <summary>
        /// Keeps a copy of the picture in the app's data folder, for Main.V7UploadPOD to send at
        /// the next sync; a cancelled pick leaves the shipment as it was.
        /// </summary>
        private void SavePOD(FileResult photo)
        {
            if (photo == null)
                return;

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "POD_" + Shipment.AWB + Path.GetExtension(photo.FullPath));
            File.Copy(photo.FullPath, path, true);
            Shipment.PhotoPath = path;
            Shipment.IsSuppliedPOD = true;
            Shipment.IsUploadedPOD = false;
            Main.DB.Update(Shipment);
        }

        protected override bool Valid()
        {
            if (!base.Valid())
                return false;

            if (!swchDelivered.IsToggled)
                return true;

            string missing = null;
            if (Shipment.RequirePOD && !Shipment.IsSuppliedPOD)
                missing = AppResources.ShipmentPage_btnPOD_Camera + " / " + AppResources.ShipmentPage_btnPOD_Gallery;
            else if (Shipment.RequireOTP && !Shipment.IsSuppliedOTP)
                missing = AppResources.ShipmentPage_btnOTP;

            if (missing == null)
                return true;

            DisplayAlert(AppResources.General_Error, missing, AppResources.General_OK);
            return false;
        }
    }
}
