/*
 * Shows one already processed shipment in two tabs, with its fields for display rather than for
 * editing. The first tab holds the consignee, the contact lines and the delivery outcome, and the
 * second lists ten extra values. InitializeComponent builds both tabs in code and keeps the
 * controls that must be set later. Most labels take their text by binding to the ShipmentData that
 * the constructor sets as BindingContext. The constructor must call InitializeComponent first,
 * because it then writes straight into those stored controls: it picks the outcome panel from
 * StatusID, resolves recipient and reason names from Main's lookup lists, and fills the ID fields.
 */
using System;
using Newtonsoft.Json;
using Plugin.Messaging;
using Runner.Dispatch.Lannevel.Helpers;
using Runner.Dispatch.Lannevel.Shared;
using Runner.Dispatch.Lannevel.ViewModels;
using SQLite;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Runner.Dispatch.Lannevel.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewProcessedShipmentPage : TabbedPage
    {

        #region [ Initializing ]

        /// <summary>
        /// The builders create these controls and keep them so the constructor can fill them; each
        /// stays null until InitializeComponent has run.
        /// </summary>
        private ContentPage pgProcessedShipment;
        private ContentPage pgData;
        private Label lblAWB;
        private Label lblCOD;
        private Label lblConsigneeName;
        private Label lblAddress1;
        private Label lblMobile;
        private Label lblTel1;
        private Label lblTel2;
        private StackLayout stckDelivered;
        private Entry txtRecipientType;
        private Entry txtRecipient;
        private StackLayout stckIDNO;
        private Label lblIDNO;
        private Label lblPassport;
        private Entry txtIDNO;
        private StackLayout stckCollectedValue;
        private Entry txtCollectdValue;
        private StackLayout stckNotDelivered;
        private Entry txtReason;
        private Entry txtUpdateNotes;
        private ActivityIndicator spnrSaving;

        /// <summary>
        /// Once the shipment is the binding context, every SetBinding path in the builders (AWB,
        /// COD, ConsigneeName, Data1 to Data10 and the rest) is read from it.
        /// </summary>
        public ViewProcessedShipmentPage(ShipmentData shipmentData)
        {
            this.InitializeComponent();
            // The title and tab icons repeat what InitializeComponent already set, so a change to
            // one must be made in both places.
            this.Title = "ProcessedShipment All Data";
            this.pgProcessedShipment.Icon = "person_40.png";
            this.pgData.Icon = "list_40.png";                       
            this.BindingContext = shipmentData;

            // What no binding fills, restored as ViewShipmentPage restores a saved outcome.
            this.stckDelivered.IsVisible = shipmentData.StatusID == 5;
            // Any StatusID other than 5 or 6 leaves both outcome panels hidden as built; for
            // example, StatusID 3 shows only the shipment details.
            this.stckNotDelivered.IsVisible = shipmentData.StatusID == 6;
            // A lookup that matches no stored ID yields null, which the lines below turn into
            // empty text.
            Recipient recipient = Main.recipients.Find(x => x.RecipientID == shipmentData.RecipientID);
            Reason reason = Main.reasons.Find(x => x.ReasonID == shipmentData.ReasonID);
            // The name column follows Main.fldName: exactly "fNameA" picks fNameA, and any other
            // value, null included, falls back to fName.
            this.txtRecipientType.Text = recipient == null ? "" : (Main.fldName == "fNameA" ? recipient.fNameA : recipient.fName);
            this.txtReason.Text = reason == null ? "" : (Main.fldName == "fNameA" ? reason.fNameA : reason.fName);
            this.txtRecipient.Text = shipmentData.RecipientName;
            // The ID block shows only when the shipment required an ID. Inside it, IsPassport
            // picks which of the two captions is visible, because both share one grid cell.
            this.stckIDNO.IsVisible = shipmentData.RequireID;
            this.lblIDNO.IsVisible = !shipmentData.IsPassport;
            this.lblPassport.IsVisible = shipmentData.IsPassport;
            this.txtIDNO.Text = shipmentData.IDNO;
            this.txtUpdateNotes.Text = shipmentData.UpdateNotes;
        }

        #endregion

        #region [ Layout ]

        /// <summary>
        /// Holds the data-tab row indices, evens first and then odds. Each label's position comes
        /// from Grid.SetRow, so this order changes only the sequence in which children are added,
        /// not where they appear. Each of 0 to 9 appears once, matching the ten rows BuildDataGrid
        /// creates.
        /// </summary>
        private static readonly int[] DataRowOrder = { 0, 2, 4, 6, 8, 1, 3, 5, 7, 9 };

        /// <summary>
        /// Asks the platform for the Large label size on every read instead of caching it.
        /// </summary>
        private static double LargeFontSize
        {
            get { return Device.GetNamedSize(NamedSize.Large, typeof(Label)); }
        }

        /// <summary>
        /// Resolves a resource key through TranslateExtension outside XAML: it calls
        /// IMarkupExtension.ProvideValue with no service provider and casts the result to string.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Each tab's content sits in a ScrollView, and the tabs are added in order, so the details
        /// tab comes first and the data tab second.
        /// </summary>
        private void InitializeComponent()
        {
            this.Title = "ProcessedShipment All Data";

            this.pgProcessedShipment = new ContentPage { Icon = "person_40.png" };
            this.pgProcessedShipment.Content = new ScrollView { Content = this.BuildShipmentGrid() };
            this.Children.Add(this.pgProcessedShipment);

            this.pgData = new ContentPage { Icon = "list_40.png" };
            this.pgData.Content = new ScrollView { Content = this.BuildDataGrid() };
            this.Children.Add(this.pgData);
        }

        private Grid BuildShipmentGrid()
        {
            // A one-cell grid lets the content stack and the activity indicator share the same
            // cell; the indicator is added last, so it draws on top.
            var rootGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };

            var content = new StackLayout();
            Grid.SetRow(content, 0);
            Grid.SetColumn(content, 0);

            // Header
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Start };
            header.Children.Add(new Label { Text = Translate("ProcessedShipmentPage_ShipmentData"), FontSize = LargeFontSize });
            content.Children.Add(header);

            // Shipment details
            var details = new StackLayout { VerticalOptions = LayoutOptions.Fill };

            // Shows a translated caption followed by the bound AWB value in bold, both joined in
            // one FormattedString.
            this.lblAWB = new Label { TextColor = Color.Accent, FontAttributes = FontAttributes.Bold, FontSize = LargeFontSize };
            this.lblAWB.SetBinding(Label.TextProperty, "ConsigneeName");
            var awbText = new FormattedString();
            awbText.Spans.Add(new Span { Text = Translate("ProcessedShipmentPage_lblAWB") });
            var awbValue = new Span { FontAttributes = FontAttributes.Bold, FontSize = LargeFontSize };
            awbValue.SetBinding(Span.TextProperty, "AWB");
            awbText.Spans.Add(awbValue);
            this.lblAWB.FormattedText = awbText;
            details.Children.Add(this.lblAWB);

            // Follows the same caption-plus-value pattern as the AWB label, with the bound COD
            // amount shown in white on the accent colour.
            this.lblCOD = new Label { BackgroundColor = Color.Accent, TextColor = Color.White };
            var codText = new FormattedString();
            codText.Spans.Add(new Span { Text = Translate("ProcessedShipmentPage_lblCOD"), FontSize = LargeFontSize, FontAttributes = FontAttributes.Bold });
            var codValue = new Span { FontSize = LargeFontSize, FontAttributes = FontAttributes.Bold };
            codValue.SetBinding(Span.TextProperty, "COD");
            codText.Spans.Add(codValue);
            this.lblCOD.FormattedText = codText;
            details.Children.Add(this.lblCOD);

            this.lblConsigneeName = new Label { TextColor = Color.Accent, FontAttributes = FontAttributes.Bold, FontSize = LargeFontSize };
            this.lblConsigneeName.SetBinding(Label.TextProperty, "ConsigneeName");
            details.Children.Add(this.lblConsigneeName);

            this.lblAddress1 = new Label { BackgroundColor = Color.Accent, FontSize = LargeFontSize, TextColor = Color.White };
            this.lblAddress1.SetBinding(Label.TextProperty, "Address1");
            details.Children.Add(this.lblAddress1);

            details.Children.Add(new Label
            {
                Text = Translate("ProcessedShipmentPage_Mobile"),
                TextColor = Color.Accent,
                FontSize = LargeFontSize,
                FontAttributes = FontAttributes.Bold
            });

            this.lblMobile = new Label { TextColor = Color.Accent, FontSize = LargeFontSize, FontAttributes = FontAttributes.Italic };
            this.lblMobile.SetBinding(Label.TextProperty, "Mobile");
            details.Children.Add(this.lblMobile);

            this.lblTel1 = new Label { TextColor = Color.Accent, FontSize = LargeFontSize, FontAttributes = FontAttributes.Italic };
            this.lblTel1.SetBinding(Label.TextProperty, "Tel1");
            details.Children.Add(this.lblTel1);

            this.lblTel2 = new Label { FontSize = LargeFontSize, FontAttributes = FontAttributes.Italic };
            this.lblTel2.SetBinding(Label.TextProperty, "Tel2");
            details.Children.Add(this.lblTel2);

            var specialInstructions = new Label { BackgroundColor = Color.Accent, TextColor = Color.White, FontSize = LargeFontSize, FontAttributes = FontAttributes.Italic };
            specialInstructions.SetBinding(Label.TextProperty, "SpecialInstructions");
            details.Children.Add(specialInstructions);

            content.Children.Add(details);

            // These spacer layouts hold no controls and only take room between the sections of the
            // stack.
            var spacerGridHolder = new StackLayout { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand };
            spacerGridHolder.Children.Add(new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            });
            content.Children.Add(spacerGridHolder);

            content.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand });

            // Delivered details
            this.stckDelivered = new StackLayout { IsVisible = false };

            this.txtRecipientType = new Entry { IsReadOnly = true, Text = "" };
            this.stckDelivered.Children.Add(this.txtRecipientType);

            this.txtRecipient = new Entry { IsReadOnly = true };
            this.stckDelivered.Children.Add(this.txtRecipient);

            // Stays hidden until the constructor applies RequireID.
            this.stckIDNO = new StackLayout { IsVisible = false };
            var idGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } }
            };

            // lblIDNO and lblPassport both sit in row 0, column 0, so only one should be visible
            // at a time; the defaults here assume an ID card until IsPassport is applied.
            this.lblIDNO = new Label
            {
                Text = Translate("ProcessedShipmentPage_lblIDNO"),
                FontSize = LargeFontSize,
                FontAttributes = FontAttributes.Bold,
                IsVisible = true
            };
            Grid.SetRow(this.lblIDNO, 0);
            Grid.SetColumn(this.lblIDNO, 0);
            idGrid.Children.Add(this.lblIDNO);

            this.lblPassport = new Label
            {
                Text = Translate("ProcessedShipmentPage_lblPassport"),
                FontSize = LargeFontSize,
                FontAttributes = FontAttributes.Bold,
                IsVisible = false
            };
            Grid.SetRow(this.lblPassport, 0);
            Grid.SetColumn(this.lblPassport, 0);
            idGrid.Children.Add(this.lblPassport);

            this.stckIDNO.Children.Add(idGrid);

            this.txtIDNO = new Entry
            {
                IsReadOnly = true,
                Placeholder = Translate("ProcessedShipmentPage_txtIDNO"),
                Keyboard = Keyboard.Numeric
            };
            this.stckIDNO.Children.Add(this.txtIDNO);

            this.stckDelivered.Children.Add(this.stckIDNO);

            this.stckCollectedValue = new StackLayout();
            // This block's visibility follows the shipment's AWBvsAWB property through binding,
            // not through the constructor.
            this.stckCollectedValue.SetBinding(VisualElement.IsVisibleProperty, "AWBvsAWB");
            var collectedGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition() }
            };

            this.txtCollectdValue = new Entry { IsReadOnly = true, Keyboard = Keyboard.Numeric };
            Grid.SetRow(this.txtCollectdValue, 0);
            Grid.SetColumn(this.txtCollectdValue, 0);
            this.txtCollectdValue.SetBinding(Entry.TextProperty, "CollectedValue");
            this.txtCollectdValue.IsVisible = false;
            collectedGrid.Children.Add(this.txtCollectdValue);

            this.stckCollectedValue.Children.Add(collectedGrid);
            this.stckDelivered.Children.Add(this.stckCollectedValue);

            content.Children.Add(this.stckDelivered);

            content.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.FillAndExpand });

            // Not delivered details
            this.stckNotDelivered = new StackLayout { IsVisible = false };

            this.txtReason = new Entry { IsReadOnly = true };
            this.stckNotDelivered.Children.Add(this.txtReason);

            this.txtUpdateNotes = new Entry { IsReadOnly = true };
            this.stckNotDelivered.Children.Add(this.txtUpdateNotes);

            content.Children.Add(this.stckNotDelivered);

            content.Children.Add(new StackLayout { VerticalOptions = LayoutOptions.End });

            rootGrid.Children.Add(content);

            // The indicator is 30 units tall, is built stopped and hidden, and overlays the
            // content in the same grid cell.
            this.spnrSaving = new ActivityIndicator { IsRunning = false, IsVisible = false, HeightRequest = 30 };
            Grid.SetRow(this.spnrSaving, 0);
            Grid.SetColumn(this.spnrSaving, 0);
            rootGrid.Children.Add(this.spnrSaving);

            return rootGrid;
        }

        /// <summary>
        /// Lays out ten caption and value pairs. Column 0 is a fixed 45 units wide for captions,
        /// and column 1 takes the remaining width for the bound values.
        /// </summary>
        private Grid BuildDataGrid()
        {
            var dataGrid = new Grid { Margin = new Thickness(20, 35, 20, 20) };

            for (int row = 0; row < 10; row++)
            {
                dataGrid.RowDefinitions.Add(new RowDefinition());
            }

            dataGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            dataGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            foreach (int row in DataRowOrder)
            {
                // Row r gets the caption key ProcessedShipmentPage_Data(r+1): row 0 uses
                // ProcessedShipmentPage_Data1 and row 9 uses ProcessedShipmentPage_Data10.
                var caption = new Label
                {
                    Text = Translate("ProcessedShipmentPage_Data" + (row + 1)),
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = DataRowColor(row)
                };
                Grid.SetRow(caption, row);
                Grid.SetColumn(caption, 0);
                dataGrid.Children.Add(caption);
            }

            // Values are added in a second pass after all captions, in the same row order, so each
            // row ends with its caption in column 0 and its value in column 1.
            foreach (int row in DataRowOrder)
            {
                var value = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    BackgroundColor = DataRowColor(row)
                };
                Grid.SetRow(value, row);
                // The value in row r binds to property Data(r+1); for example, row 4 binds Data5,
                // which pairs it with the caption in the same row.
                value.SetBinding(Label.TextProperty, "Data" + (row + 1));
                Grid.SetColumn(value, 1);
                dataGrid.Children.Add(value);
            }

            return dataGrid;
        }

        /// <summary>
        /// Alternates shading by row: even rows (Data1, Data3, …) get Beige and odd rows (Data2,
        /// Data4, …) get Ivory, so a caption and its value always share a colour.
        /// </summary>
        private static Color DataRowColor(int row)
        {
            return row % 2 == 0 ? Color.Beige : Color.Ivory;
        }

        #endregion

    }
}
