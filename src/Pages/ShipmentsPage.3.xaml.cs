using Runner.Dispatch.Lannevel.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Runner.Dispatch.Lannevel.ViewModels;

namespace Runner.Dispatch.Lannevel.Pages
{
    public partial class ShipmentsPage : TabbedPage
    {
    }
}
