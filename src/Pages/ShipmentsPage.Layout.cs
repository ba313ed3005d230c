/*
 * Builds the page in code as four tabs: pending, delivered, not delivered and delivery group. Each
 * tab holds a search bar bound to its filter, a barcode button, a pull-to-refresh list bound to
 * its shipment collection and a hidden spinner. Rows come from nested template classes that get
 * the page as root.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Runner.Dispatch.Lannevel.Helpers;
using Runner.Dispatch.Lannevel.Shared;

namespace Runner.Dispatch.Lannevel.Pages
{
    public partial class ShipmentsPage : TabbedPage
    {
        private ContentPage pgPending;
        private Label lblTitle;
        private SearchBar srchPending;
        private Button btnPendingBarcode;
        /// <summary>
        /// Pending rows reach this field through their root page when they load, so it must be
        /// assigned before any row is created.
        /// </summary>
        private ListView LstPending;
        private ActivityIndicator spnrPending;
        private ContentPage pgDelivered;
        private SearchBar srchDelivered;
        private Button btnDeliveredBarcode;
        private ListView LstDelivered;
        private ActivityIndicator spnrDelivered;
        private ContentPage pgNotDelivered;
        private SearchBar srchNotDelivered;
        private Button btnNotDeliveredBarcode;
        private ListView LstNotDelivered;
        private ActivityIndicator spnrNotDelivered;
        private ContentPage pgDeliveryGroup;
        private SearchBar srchDeliveryGroup;
        private Button btnDeliveryGroupBarcode;
        private ListView LstDeliveryGroup;
        private ActivityIndicator spnrDeliveryGroup;

        private void InitializeComponent()
        {
            Title = "Design time title";
            SetBinding(VisualElement.FlowDirectionProperty, new Binding("PageDirection"));

            // Pending
            pgPending = new ContentPage { Icon = "person_40.png" };
            pgPending.SetBinding(Page.TitleProperty, new Binding("NoOfPending"));

            var pendingGrid = new Grid();
            pendingGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            pendingGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pendingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            lblTitle = new Label
            {
                Text = "Title",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Blue,
                TextColor = Color.White
            };
            lblTitle.FontSize = Device.GetNamedSize(NamedSize.Small, lblTitle);
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 0);
            pendingGrid.Children.Add(lblTitle);

            var pendingContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(pendingContent, 1);
            Grid.SetColumn(pendingContent, 0);

            var pendingHeader = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0)
            };

            srchPending = new SearchBar();
            srchPending.SetBinding(SearchBar.TextProperty, new Binding("PendingFilter"));
            srchPending.Placeholder = (string)((IMarkupExtension)new TranslateExtension { Text = "ShipmentsPage_Search" }).ProvideValue(null);
            srchPending.HorizontalOptions = LayoutOptions.FillAndExpand;
            srchPending.HorizontalTextAlignment = TextAlignment.Start;
            pendingHeader.Children.Add(srchPending);

            var pendingScanGrid = new Grid();
            pendingScanGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pendingScanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            btnPendingBarcode = new Button
            {
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnPendingBarcode.Clicked += btnPendingBarcode_Clicked;
            pendingScanGrid.Children.Add(btnPendingBarcode);

            var pendingIcon = new IconView { HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(10) };
            pendingIcon.SetValue(IconView.SourceProperty, "barcode_40.png");
            pendingIcon.SetValue(IconView.ForegroundProperty, Color.Accent);
            Grid.SetColumn(pendingIcon, 0);
            Grid.SetRow(pendingIcon, 0);
            pendingScanGrid.Children.Add(pendingIcon);

            pendingHeader.Children.Add(pendingScanGrid);
            pendingContent.Children.Add(pendingHeader);

            LstPending = new ListView { IsPullToRefreshEnabled = true, HasUnevenRows = true };
            LstPending.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("PendingShipments"));
            LstPending.ItemSelected += LstPending_ItemSelected;
            LstPending.Refreshing += LstPending_Refreshing;
            var pendingTemplate = new DataTemplate();
            ((IDataTemplate)pendingTemplate).LoadTemplate = new PendingRowTemplate
            {
                parentValues = new object[] { pendingTemplate, LstPending, pendingContent, pendingGrid, pgPending, this },
                root = this
            }.LoadDataTemplate;
            LstPending.ItemTemplate = pendingTemplate;
            pendingContent.Children.Add(LstPending);
            pendingGrid.Children.Add(pendingContent);

            spnrPending = new ActivityIndicator { IsRunning = false, IsVisible = false, HeightRequest = 30 };
            Grid.SetRow(spnrPending, 1);
            Grid.SetColumn(spnrPending, 0);
            pendingGrid.Children.Add(spnrPending);

            pgPending.Content = pendingGrid;
            Children.Add(pgPending);

            // Delivered
            pgDelivered = new ContentPage { Icon = "ok_40.png" };
            pgDelivered.SetBinding(Page.TitleProperty, new Binding("NoOfDelivered"));

            var deliveredGrid = new Grid();
            deliveredGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            deliveredGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var deliveredContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(deliveredContent, 0);
            Grid.SetColumn(deliveredContent, 0);

            var deliveredHeader = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            srchDelivered = new SearchBar();
            srchDelivered.SetBinding(SearchBar.TextProperty, new Binding("DeliveredFilter"));
            srchDelivered.Placeholder = (string)((IMarkupExtension)new TranslateExtension { Text = "ShipmentsPage_Search" }).ProvideValue(null);
            srchDelivered.HorizontalOptions = LayoutOptions.FillAndExpand;
            srchDelivered.HorizontalTextAlignment = TextAlignment.Start;
            deliveredHeader.Children.Add(srchDelivered);

            var deliveredScanGrid = new Grid();
            deliveredScanGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            deliveredScanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            btnDeliveredBarcode = new Button
            {
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnDeliveredBarcode.Clicked += btnDeliveredBarcode_Clicked;
            deliveredScanGrid.Children.Add(btnDeliveredBarcode);

            var deliveredIcon = new IconView { HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(10) };
            deliveredIcon.SetValue(IconView.SourceProperty, "barcode_40.png");
            deliveredIcon.SetValue(IconView.ForegroundProperty, Color.Accent);
            Grid.SetColumn(deliveredIcon, 0);
            Grid.SetRow(deliveredIcon, 0);
            deliveredScanGrid.Children.Add(deliveredIcon);

            deliveredHeader.Children.Add(deliveredScanGrid);
            deliveredContent.Children.Add(deliveredHeader);

            LstDelivered = new ListView { IsPullToRefreshEnabled = true, HasUnevenRows = true };
            LstDelivered.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("DeliveredShipments"));
            LstDelivered.ItemSelected += LstDelivered_ItemSelected;
            LstDelivered.Refreshing += LstDelivered_Refreshing;
            var deliveredTemplate = new DataTemplate();
            ((IDataTemplate)deliveredTemplate).LoadTemplate = new DeliveredRowTemplate
            {
                parentValues = new object[] { deliveredTemplate, LstDelivered, deliveredContent, deliveredGrid, pgDelivered, this },
                root = this
            }.LoadDataTemplate;
            LstDelivered.ItemTemplate = deliveredTemplate;
            deliveredContent.Children.Add(LstDelivered);
            deliveredGrid.Children.Add(deliveredContent);

            spnrDelivered = new ActivityIndicator { IsRunning = false, IsVisible = false, HeightRequest = 30 };
            Grid.SetRow(spnrDelivered, 0);
            Grid.SetColumn(spnrDelivered, 0);
            deliveredGrid.Children.Add(spnrDelivered);

            pgDelivered.Content = deliveredGrid;
            Children.Add(pgDelivered);

            // Not delivered
            pgNotDelivered = new ContentPage { Icon = "cancel_40.png" };
            pgNotDelivered.SetBinding(Page.TitleProperty, new Binding("NoOfNotDelivered"));

            var notDeliveredGrid = new Grid();
            notDeliveredGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            notDeliveredGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var notDeliveredContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(notDeliveredContent, 0);
            Grid.SetColumn(notDeliveredContent, 0);

            var notDeliveredHeader = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            srchNotDelivered = new SearchBar();
            srchNotDelivered.SetBinding(SearchBar.TextProperty, new Binding("NotDeliveredFilter"));
            srchNotDelivered.Placeholder = (string)((IMarkupExtension)new TranslateExtension { Text = "ShipmentsPage_Search" }).ProvideValue(null);
            srchNotDelivered.HorizontalOptions = LayoutOptions.FillAndExpand;
            srchNotDelivered.HorizontalTextAlignment = TextAlignment.Start;
            notDeliveredHeader.Children.Add(srchNotDelivered);

            var notDeliveredScanGrid = new Grid();
            notDeliveredScanGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            notDeliveredScanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            btnNotDeliveredBarcode = new Button
            {
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnNotDeliveredBarcode.Clicked += btnNotDeliveredBarcode_Clicked;
            notDeliveredScanGrid.Children.Add(btnNotDeliveredBarcode);

            var notDeliveredIcon = new IconView { HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(10) };
            notDeliveredIcon.SetValue(IconView.SourceProperty, "barcode_40.png");
            notDeliveredIcon.SetValue(IconView.ForegroundProperty, Color.Accent);
            Grid.SetColumn(notDeliveredIcon, 0);
            Grid.SetRow(notDeliveredIcon, 0);
            notDeliveredScanGrid.Children.Add(notDeliveredIcon);

            notDeliveredHeader.Children.Add(notDeliveredScanGrid);
            notDeliveredContent.Children.Add(notDeliveredHeader);

            LstNotDelivered = new ListView { IsPullToRefreshEnabled = true, HasUnevenRows = true };
            Grid.SetRow(LstNotDelivered, 0);
            Grid.SetColumn(LstNotDelivered, 0);
            LstNotDelivered.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("NotDeliveredShipments"));
            LstNotDelivered.ItemSelected += LstNotDelivered_ItemSelected;
            LstNotDelivered.Refreshing += LstNotDelivered_Refreshing;
            var notDeliveredTemplate = new DataTemplate();
            ((IDataTemplate)notDeliveredTemplate).LoadTemplate = new NotDeliveredRowTemplate
            {
                parentValues = new object[] { notDeliveredTemplate, LstNotDelivered, notDeliveredContent, notDeliveredGrid, pgNotDelivered, this },
                root = this
            }.LoadDataTemplate;
            LstNotDelivered.ItemTemplate = notDeliveredTemplate;
            notDeliveredContent.Children.Add(LstNotDelivered);
            notDeliveredGrid.Children.Add(notDeliveredContent);

            spnrNotDelivered = new ActivityIndicator { IsRunning = false, IsVisible = false, HeightRequest = 30 };
            Grid.SetRow(spnrNotDelivered, 0);
            Grid.SetColumn(spnrNotDelivered, 0);
            notDeliveredGrid.Children.Add(spnrNotDelivered);

            pgNotDelivered.Content = notDeliveredGrid;
            Children.Add(pgNotDelivered);

            // Delivery group
            pgDeliveryGroup = new ContentPage { Icon = "ctoc_40.png" };
            pgDeliveryGroup.SetBinding(Page.TitleProperty, new Binding("NoOfDeliveryGroup"));

            var deliveryGroupGrid = new Grid();
            deliveryGroupGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            deliveryGroupGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var deliveryGroupContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Grid.SetRow(deliveryGroupContent, 0);
            Grid.SetColumn(deliveryGroupContent, 0);

            var deliveryGroupHeader = new StackLayout
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal
            };

            srchDeliveryGroup = new SearchBar();
            srchDeliveryGroup.SetBinding(SearchBar.TextProperty, new Binding("DeliveryGroupFilter"));
            srchDeliveryGroup.Placeholder = (string)((IMarkupExtension)new TranslateExtension { Text = "ShipmentsPage_Search" }).ProvideValue(null);
            srchDeliveryGroup.HorizontalOptions = LayoutOptions.FillAndExpand;
            srchDeliveryGroup.HorizontalTextAlignment = TextAlignment.Start;
            deliveryGroupHeader.Children.Add(srchDeliveryGroup);

            var deliveryGroupScanGrid = new Grid();
            deliveryGroupScanGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            deliveryGroupScanGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            btnDeliveryGroupBarcode = new Button
            {
                WidthRequest = 50,
                HeightRequest = 50,
                CornerRadius = 25,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnDeliveryGroupBarcode.Clicked += btnDeliveryGroupBarcode_Clicked;
            deliveryGroupScanGrid.Children.Add(btnDeliveryGroupBarcode);

            var deliveryGroupIcon = new IconView { HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(10) };
            deliveryGroupIcon.SetValue(IconView.SourceProperty, "barcode_40.png");
            deliveryGroupIcon.SetValue(IconView.ForegroundProperty, Color.Accent);
            Grid.SetColumn(deliveryGroupIcon, 0);
            Grid.SetRow(deliveryGroupIcon, 0);
            deliveryGroupScanGrid.Children.Add(deliveryGroupIcon);

            deliveryGroupHeader.Children.Add(deliveryGroupScanGrid);
            deliveryGroupContent.Children.Add(deliveryGroupHeader);

            LstDeliveryGroup = new ListView { IsPullToRefreshEnabled = true, HasUnevenRows = true };
            Grid.SetRow(LstDeliveryGroup, 0);
            Grid.SetColumn(LstDeliveryGroup, 0);
            LstDeliveryGroup.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("DeliveryGroupShipments"));
            LstDeliveryGroup.ItemSelected += LstDeliveryGroup_ItemSelected;
            LstDeliveryGroup.Refreshing += LstDeliveryGroup_Refreshing;
            var deliveryGroupTemplate = new DataTemplate();
            ((IDataTemplate)deliveryGroupTemplate).LoadTemplate = new DeliveryGroupRowTemplate
            {
                parentValues = new object[] { deliveryGroupTemplate, LstDeliveryGroup, deliveryGroupContent, deliveryGroupGrid, pgDeliveryGroup, this },
                root = this
            }.LoadDataTemplate;
            LstDeliveryGroup.ItemTemplate = deliveryGroupTemplate;
            deliveryGroupContent.Children.Add(LstDeliveryGroup);
            deliveryGroupGrid.Children.Add(deliveryGroupContent);

            spnrDeliveryGroup = new ActivityIndicator { IsRunning = false, IsVisible = false, HeightRequest = 30 };
            Grid.SetRow(spnrDeliveryGroup, 0);
            Grid.SetColumn(spnrDeliveryGroup, 0);
            deliveryGroupGrid.Children.Add(spnrDeliveryGroup);

            pgDeliveryGroup.Content = deliveryGroupGrid;
            Children.Add(pgDeliveryGroup);

            // The delivery-group rows find their list by name.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("LstDeliveryGroup", LstDeliveryGroup);
        }
    }
}
