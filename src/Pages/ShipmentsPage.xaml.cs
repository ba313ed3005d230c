using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Runner.Dispatch.Lannevel.ViewModels;
using Runner.Dispatch.Lannevel.Shared;
using ZXing.Mobile;
using ZXing;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.Resources;
using Runner.Dispatch.Lannevel.Helpers;
using Xamarin.Forms.Internals;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShipmentsPage : TabbedPage
    {
        private ContentPage pgPending;
        private Label lblTitle;
        private SearchBar srchPending;
        private Button btnPendingBarcode;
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

        public ShipmentsPage()
        {
            InitializeComponent();
            Appearing += EventPage_OnAppearing;
            BindingContext = Main.activeShipments;
            // Lists are filled once at construction from the shared activeShipments object, which
            // also serves as the binding context.
            Main.activeShipments.ReCalcShipments();
        }

        /// <summary>
        /// Builds the four tabs in code, one per shipment state, in the order pending, delivered,
        /// not delivered, delivery group. Each tab's title binds to its count. Only the pending tab
        /// has the 25-unit title row, so its content and spinner go in row 1, while the other tabs
        /// use row 0. Each spinner shares its grid cell with the list and sits on top of it.
        /// </summary>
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

        private void EventPage_OnAppearing(object sender, EventArgs e)
        {
            // A failure to build the title is swallowed so that showing the page is never blocked
            // by it.
            try
            {
                lblTitle.Text = Main.GetTitle();
            }
            catch (Exception)
            {
            }
           
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            // ReCalcShipments runs synchronously on the UI thread, so the spinner may never be
            // drawn between showing and hiding it.
            spnrPending.IsVisible = true;
            spnrPending.IsRunning = true;
            Main.activeShipments.ReCalcShipments();
            spnrPending.IsVisible = false;
            spnrPending.IsRunning = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored and true is always returned, so the back button never
            // pops this page; it only clears the search filters.
            base.OnBackButtonPressed();
            // All four filters are reset.
            Main.activeShipments.PendingFilter = "";
            Main.activeShipments.DeliveredFilter = "";
            Main.activeShipments.NotDeliveredFilter = "";
            Main.activeShipments.DeliveryGroupFilter = "";
            return true;
        }

        #region Pending

        private async void LstPending_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            // The spinner stays visible only until the modal push finishes, not while the detail
            // page is open.
            spnrPending.IsVisible = true;
            spnrPending.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            // Clearing the selection lets the same row be tapped again later, since ItemSelected
            // fires only when the selection changes; the null check above drops the event this
            // reset raises.
            LstPending.SelectedItem = null;
            // The handler is taken off before it is added, so a shipment opened several times
            // recalculates the lists once when its data changes.
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;

            // Company API version 7 gets its own detail page; every other version uses the general
            // one. All four tabs must keep this choice in step.
            if (Main.currentCompany.ApiVersion==7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrPending.IsVisible = false;
            spnrPending.IsRunning = false;
        }

        /// <summary>
        /// The list's own pull-to-refresh indicator is switched off only after the synchronous
        /// recalculation returns.
        /// </summary>
        private void LstPending_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnPendingBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Scan failures, such as a missing camera permission, are shown to the user
                // instead of escaping this async void handler.
                Result result = await GetScanner().Scan();
                srchPending.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }
       
        #endregion

        #region Delivered

        private async void LstDelivered_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            spnrDelivered.IsVisible = true;
            spnrDelivered.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;
            LstDelivered.SelectedItem = null;
            if (Main.currentCompany.ApiVersion == 7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrDelivered.IsVisible = false;
            spnrDelivered.IsRunning = false;
        }

        private void LstDelivered_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnDeliveredBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Result result = await GetScanner().Scan();
                srchDelivered.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

        #endregion

        #region Not Delivered

        private async void LstNotDelivered_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            spnrNotDelivered.IsVisible = true;
            spnrNotDelivered.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;
            LstNotDelivered.SelectedItem = null;
            if (Main.currentCompany.ApiVersion == 7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrNotDelivered.IsVisible = false;
            spnrNotDelivered.IsRunning = false;
        }

        private void LstNotDelivered_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnNotDeliveredBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Result result = await GetScanner().Scan();
                srchNotDelivered.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

        #endregion

        #region Delivery Group

        private async void LstDeliveryGroup_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            spnrDeliveryGroup.IsVisible = true;
            spnrDeliveryGroup.IsRunning = true;
            Shipment selectedShipment = (Shipment)e.SelectedItem;
            selectedShipment.DataChanged -= OnDataChanged;
            selectedShipment.DataChanged += OnDataChanged;
            LstDeliveryGroup.SelectedItem = null;
            if (Main.currentCompany.ApiVersion == 7)
            {
                await Navigation.PushModalAsync(new ViewShipmentPage7(selectedShipment));
            } else
            {
                await Navigation.PushModalAsync(new ViewShipmentPage(selectedShipment));
            }
            spnrDeliveryGroup.IsVisible = false;
            spnrDeliveryGroup.IsRunning = false;
        }

        private void LstDeliveryGroup_Refreshing(object sender, EventArgs e)
        {
            Main.activeShipments.ReCalcShipments();
            ((ListView)sender).IsRefreshing = false;
        }

        private async void btnDeliveryGroupBarcode_Clicked(object sender, EventArgs e)
        {
            try
            {
                Result result = await GetScanner().Scan();
                srchDeliveryGroup.Text = HandleResult(result);
            }
            catch (Exception ex)
            {
                await DisplayAlert(AppResources.General_Barcode, ex.Message, AppResources.General_OK);
            }
        }

        #endregion



        /// <summary>
        /// A cancelled scan yields a null result, which becomes an empty string and so clears the
        /// tab's search box.
        /// </summary>
        private string HandleResult(Result result)
        {
            if (result != null)
                return result.Text;
            else
                return "";
        }

        /// <summary>
        /// A new scanner is built for every scan, so its texts are set again each time.
        /// </summary>
        private MobileBarcodeScanner GetScanner()
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            scanner.TopText = "Hold the camera up to the barcode\nAbout 6 inches away";
            scanner.BottomText = "Wait for the barcode to automatically scan!";
            scanner.FlashButtonText = "flash";

            return scanner; 
        }

        // Row template for a shipment that has been completed.
        private DataTemplate CreateCompletedShipmentTemplate()
        {
            // The factory runs once per realized row, so each cell gets its own grid and labels
            // rather than sharing views.
            return new DataTemplate(() => CreateShipmentCell("ok_40.png"));
        }

        // Row template for a shipment that has been cancelled.
        private DataTemplate CreateCancelledShipmentTemplate()
        {
            return new DataTemplate(() => CreateShipmentCell("cancel_40.png"));
        }

        /// <summary>
        /// Builds one shipment row. Only the icon differs between the completed and cancelled
        /// styles, so both row templates share this layout.
        /// </summary>
        private static ViewCell CreateShipmentCell(string iconSource)
        {
            var grid = new Grid { Padding = new Thickness(5) };
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var icon = new IconView();
            icon.SetValue(IconView.ForegroundProperty, Color.Accent);
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            // The icon spans all three text rows, so it stays beside the whole entry in the fixed
            // 40-unit first column.
            Grid.SetRowSpan(icon, 3);
            icon.SetValue(IconView.SourceProperty, iconSource);
            grid.Children.Add(icon);

            var consigneeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(consigneeLabel, 0);
            Grid.SetColumn(consigneeLabel, 1);
            // Bindings resolve against the row's BindingContext, so each shipment item needs
            // ConsigneeName, Address1 and SpecialInstructions properties. A missing or null
            // property leaves its label empty.
            consigneeLabel.SetBinding(Label.TextProperty, "ConsigneeName");
            grid.Children.Add(consigneeLabel);

            var addressLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(addressLabel, 1);
            Grid.SetColumn(addressLabel, 1);
            addressLabel.SetBinding(Label.TextProperty, "Address1");
            grid.Children.Add(addressLabel);

            var instructionsLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetRow(instructionsLabel, 2);
            Grid.SetColumn(instructionsLabel, 1);
            instructionsLabel.SetBinding(Label.TextProperty, "SpecialInstructions");
            grid.Children.Add(instructionsLabel);

            return new ViewCell { View = grid };
        }

        private sealed partial class DeliveryGroupRowTemplate
        {
            internal object[] parentValues;
            internal ShipmentsPage root;


            /// <summary>
            /// Builds one list row: a person icon spanning the three text rows, bold single-line
            /// labels for name, address and instructions, and a remove button in a fixed 40-unit
            /// bottom row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var firstRow = new global::Xamarin.Forms.RowDefinition ();
                var secondRow = new global::Xamarin.Forms.RowDefinition ();
                var thirdRow = new global::Xamarin.Forms.RowDefinition ();
                var buttonRow = new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength (40) };
                var iconColumn = new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength (40) };
                var textColumn = new global::Xamarin.Forms.ColumnDefinition { Width = global::Xamarin.Forms.GridLength.Star };
                var iconView = new global::Runner.Dispatch.Lannevel.Shared.IconView ();
                var nameLabel = new global::Xamarin.Forms.Label ();
                var addressLabel = new global::Xamarin.Forms.Label ();
                var instructionsLabel = new global::Xamarin.Forms.Label ();
                var removeButton = new global::Xamarin.Forms.Button ();
                var item = new global::Xamarin.Forms.Grid ();
                var cell = new global::Xamarin.Forms.ViewCell ();

                item.StyleId = "Item";
                item.Padding = new global::Xamarin.Forms.Thickness (5.0);
                item.RowDefinitions.Add (firstRow);
                item.RowDefinitions.Add (secondRow);
                item.RowDefinitions.Add (thirdRow);
                item.RowDefinitions.Add (buttonRow);
                item.ColumnDefinitions.Add (iconColumn);
                item.ColumnDefinitions.Add (textColumn);

                iconView.SetValue (global::Runner.Dispatch.Lannevel.Shared.IconView.ForegroundProperty, global::Xamarin.Forms.Color.Accent);
                global::Xamarin.Forms.Grid.SetRow (iconView, 0);
                global::Xamarin.Forms.Grid.SetColumn (iconView, 0);
                // Spanning rows 0 to 2 keeps the icon beside all three labels but clear of the
                // button row.
                global::Xamarin.Forms.Grid.SetRowSpan (iconView, 3);
                iconView.SetValue (global::Runner.Dispatch.Lannevel.Shared.IconView.SourceProperty, "person_40.png");
                item.Children.Add (iconView);

                global::Xamarin.Forms.Grid.SetRow (nameLabel, 0);
                global::Xamarin.Forms.Grid.SetColumn (nameLabel, 1);
                nameLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding ("ConsigneeName"));
                nameLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                nameLabel.FontSize = global::Xamarin.Forms.Device.GetNamedSize (global::Xamarin.Forms.NamedSize.Large, typeof (global::Xamarin.Forms.Label));
                nameLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation;
                item.Children.Add (nameLabel);

                global::Xamarin.Forms.Grid.SetRow (addressLabel, 1);
                global::Xamarin.Forms.Grid.SetColumn (addressLabel, 1);
                addressLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding ("Address1"));
                addressLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                addressLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation;
                item.Children.Add (addressLabel);

                global::Xamarin.Forms.Grid.SetRow (instructionsLabel, 2);
                global::Xamarin.Forms.Grid.SetColumn (instructionsLabel, 1);
                instructionsLabel.SetBinding (global::Xamarin.Forms.Label.TextProperty, new global::Xamarin.Forms.Binding ("SpecialInstructions"));
                instructionsLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
                instructionsLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation;
                item.Children.Add (instructionsLabel);

                global::Xamarin.Forms.Grid.SetRow (removeButton, 3);
                global::Xamarin.Forms.Grid.SetColumn (removeButton, 1);
                var translate = new global::Runner.Dispatch.Lannevel.Helpers.TranslateExtension ();
                translate.Text = "ShipmentsPage_RemoveFromGroup";
                // The button text is looked up once through the markup extension when the row is
                // built, with no service provider given.
                removeButton.Text = (string)((global::Xamarin.Forms.Xaml.IMarkupExtension)translate).ProvideValue (null);

                object deliveryGroupList = null;
                // Walks the parent chain and stops at the first bindable object whose name scope
                // resolves "LstDeliveryGroup"; non-bindable parents and scopes without that name
                // are skipped.
                foreach (var parent in parentValues)
                {
                    var bindable = parent as global::Xamarin.Forms.BindableObject;
                    if (bindable == null)
                        continue;
                    var scope = global::Xamarin.Forms.Internals.NameScope.GetNameScope (bindable);
                    deliveryGroupList = scope?.FindByName ("LstDeliveryGroup");
                    if (deliveryGroupList != null)
                        break;
                }

                // The button's BindingContext is rebound to the list's own BindingContext so the
                // command resolves on the page-level model rather than on the row's shipment. If
                // no ancestor name scope held "LstDeliveryGroup", the source is null and the
                // command binding finds nothing.
                removeButton.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: deliveryGroupList));
                removeButton.SetBinding (global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding ("SwitchDeliveryGroupCommand"));
                // CommandParameter must name the row's Grid as source, because the button's own
                // BindingContext no longer holds the shipment; this passes the row's shipment to
                // the command.
                removeButton.SetBinding (global::Xamarin.Forms.Button.CommandParameterProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: item));
                item.Children.Add (removeButton);

                cell.View = item;
                return cell;
            }
        }

        /// <summary>
        /// The pending list's row: AWB, name, mobile, phone, address and instructions beside a
        /// person icon, and a button that adds the shipment to the delivery group.
        /// </summary>
        private sealed class PendingRowTemplate
        {
            internal object[] parentValues;
            internal ShipmentsPage root;

            internal object LoadDataTemplate()
            {
                var item = new Grid { StyleId = "Item", Padding = new Thickness(5) };
                for (int row = 0; row < 6; row++)
                    item.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var iconView = new IconView { Foreground = Color.Accent, Source = "person_40.png" };
                Grid.SetRowSpan(iconView, 3);
                item.Children.Add(iconView, 0, 0);

                double large = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                var awbLabel = new Label { FontSize = large, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                var nameLabel = new Label { FontSize = large, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                var lblMobile = new Label { FontSize = large, TextColor = Color.Accent, FontAttributes = FontAttributes.Italic };
                var lblTel1 = new Label { FontSize = large, TextColor = Color.Accent, FontAttributes = FontAttributes.Italic };
                var addressLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                var instructionsLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                string[] paths = { "AWB", "ConsigneeName", "Mobile", "Tel1", "Address1", "SpecialInstructions" };
                Label[] labels = { awbLabel, nameLabel, lblMobile, lblTel1, addressLabel, instructionsLabel };
                for (int row = 0; row < labels.Length; row++)
                {
                    labels[row].SetBinding(Label.TextProperty, paths[row]);
                    item.Children.Add(labels[row], 1, row);
                }

                // As in the delivery-group rows, the button runs the page model's command with the
                // row's shipment.
                var addButton = new Button { Text = (string)((IMarkupExtension)new TranslateExtension { Text = "ShipmentsPage_AddToGroup" }).ProvideValue(null) };
                addButton.SetBinding(BindingContextProperty, new Binding("BindingContext", source: root.LstPending));
                addButton.SetBinding(Button.CommandProperty, new Binding("SwitchDeliveryGroupCommand"));
                addButton.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext", source: item));
                item.Children.Add(addButton, 1, 6);

                return new ViewCell { View = item };
            }
        }

        /// <summary>
        /// The delivered list's row.
        /// </summary>
        private sealed class DeliveredRowTemplate
        {
            internal object[] parentValues;
            internal ShipmentsPage root;

            internal object LoadDataTemplate() => root.CreateCompletedShipmentTemplate().CreateContent();
        }

        /// <summary>
        /// The not-delivered list's row.
        /// </summary>
        private sealed class NotDeliveredRowTemplate
        {
            internal object[] parentValues;
            internal ShipmentsPage root;

            internal object LoadDataTemplate() => root.CreateCancelledShipmentTemplate().CreateContent();
        }
    }
}
