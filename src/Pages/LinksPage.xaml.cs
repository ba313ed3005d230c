using Runner.Dispatch.Lannevel.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinksPage : ContentPage
    {
        public ObservableCollection<string> Items { get; set; }
        bool isRowEven;
        public LinksPage()
        {
            InitializeComponent();
        }
        async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            // The cast assumes every item in Links is a Link; any other type throws here.
            Link item = (Link)e.Item;        
            try
            {
                // Any failure to open the address is swallowed, so deselection below still runs.
                await Browser.OpenAsync(item.LinkData, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
            }

            // Manually deselect the tapped Item
            ((ListView)sender).SelectedItem = null;
        }
        /// <summary>
        /// Tints alternate rows by their item's index in the list, and clears the tint of the
        /// others, so a cell reused by RecycleElement shows the tint of the row it now holds.
        /// </summary>
        private void ViewCell_Appearing(object sender, EventArgs e)
        {
            try
            {
                ViewCell viewCell = (ViewCell)sender;
                isRowEven = Shared.Main.links.IndexOf((Link)viewCell.BindingContext) % 2 == 1;
                if (viewCell.View != null)
                {
                    viewCell.View.BackgroundColor = isRowEven ? Color.Default : Color.LightBlue;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
