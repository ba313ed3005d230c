/*
 * Lists active pickups in two tabs bound to the shared Main.activePickups object, recalculating
 * them on construction, on pull-to-refresh and when an opened pickup raises DataChanged. Tapping a
 * row clears the selection, subscribes this page to that pickup's DataChanged and pushes a modal
 * ViewPickupPage.
 */
using Runner.Dispatch.Lannevel.Shared;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickupsPage : TabbedPage
    {
        public PickupsPage()
        {
            InitializeComponent();
            // Binding to the shared instance means filters and recalculations here act on the same
            // object other code holds.
            this.BindingContext = Main.activePickups;
            Main.activePickups.ReCalcPickups();
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            spnrCToC.IsVisible = true;
            spnrCToC.IsRunning = true;
            Main.activePickups.ReCalcPickups();
            spnrCToC.IsVisible = false;
            spnrCToC.IsRunning = false;
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Both filters are reset to empty strings; returning true tells Xamarin.Forms the back
            // press was handled.
            Main.activePickups.CToCFilter = "";
            Main.activePickups.NormalFilter = "";
            return true;
        }

        private async void LstCToC_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below fires this handler again with null, and this check stops
            // that second call.
            if (e.SelectedItem == null)
            {
                return; // has been set to null, do not 'process' tapped event
            }
            spnrCToC.IsVisible = true;
            spnrCToC.IsRunning = true;
            var item = (ViewModels.Pickup)e.SelectedItem;
            // Clearing the selection lets the same row be tapped again.
            LstCToC.SelectedItem = null;
            // The handler is taken off before it is added, so repeated opens run ReCalcPickups
            // once.
            item.DataChanged -= OnDataChanged;
            item.DataChanged += OnDataChanged;
            await Navigation.PushModalAsync(new ViewPickupPage(item));
            // The spinner stays on until PushModalAsync completes, not until the modal page
            // closes.
            spnrCToC.IsVisible = false;
            spnrCToC.IsRunning = false;
        }

        private void LstCToC_Refreshing(object sender, EventArgs e)
        {
            Main.activePickups.ReCalcPickups();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void LstNormal_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return; // has been set to null, do not 'process' tapped event
            }
            spnrNormal.IsVisible = true;
            spnrNormal.IsRunning = true;
            var item = (ViewModels.Pickup)e.SelectedItem;
            LstNormal.SelectedItem = null;
            // Same pattern as the CToC list, using this list's spinner.
            item.DataChanged -= OnDataChanged;
            item.DataChanged += OnDataChanged;
            await Navigation.PushModalAsync(new ViewPickupPage(item));
            spnrNormal.IsVisible = false;
            spnrNormal.IsRunning = false;
        }

        private void LstNormal_Refreshing(object sender, EventArgs e)
        {
            Main.activePickups.ReCalcPickups();
            ((ListView)sender).IsRefreshing = false;
        }
    }
}
