/*
 * Defines how each of the four lists draws a row. Pending and delivery-group rows show the
 * shipment's fields beside a person icon, with a button that passes the row's shipment to
 * SwitchDeliveryGroupCommand. That command is reached through the list's binding context.
 * Delivered and not-delivered rows share CreateShipmentCell and differ only by icon file. Each
 * template class is created in InitializeComponent, with the page as root and the row's ancestors
 * in parentValues.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Runner.Dispatch.Lannevel.Helpers;
using Runner.Dispatch.Lannevel.Shared;

namespace Runner.Dispatch.Lannevel.Pages
{
    public partial class ShipmentsPage : TabbedPage
    {
        // Row template for a shipment that has been completed.
        private DataTemplate CreateCompletedShipmentTemplate()
        {
            // DeliveredRowTemplate calls this and then CreateContent for every row, so a new
            // DataTemplate is made each time rather than reused.
            return new DataTemplate(() => CreateShipmentCell("ok_40.png"));
        }

        // Row template for a shipment that has been cancelled.
        private DataTemplate CreateCancelledShipmentTemplate()
        {
            // Called once per not-delivered row, like the completed template, with cancel_40.png
            // passed as the icon.
            return new DataTemplate(() => CreateShipmentCell("cancel_40.png"));
        }

        /// <summary>
        /// Static, so a cell depends only on iconSource and the shipment it inherits as
        /// BindingContext. The icon sits in a 40-wide column spanning all three rows; consignee
        /// name, first address line and special instructions fill the star column.
        /// </summary>
        private static ViewCell CreateShipmentCell(string iconSource)
        {
            var grid = new Grid { Padding = new Thickness(5) };
            // RowDefinition defaults to star height, so the three text rows share the height
            // equally.
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var icon = new IconView();
            icon.SetValue(IconView.ForegroundProperty, Color.Accent);
            Grid.SetRow(icon, 0);
            Grid.SetColumn(icon, 0);
            // Spanning 3 keeps the icon beside all three text rows instead of only the name row.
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
            // Paths resolve against the row's shipment, because the cell passes its BindingContext
            // down to the grid and its labels.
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
            /// <summary>
            /// Filled in InitializeComponent with the template, list, content stack, tab grid, tab
            /// page and page, in that order; searched below for a name scope.
            /// </summary>
            internal object[] parentValues;
            internal ShipmentsPage root;


            /// <summary>
            /// Builds one new cell per call, with three text rows, a 40-high fourth row for the
            /// remove button, and a 40-wide icon column.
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
                // The span covers only the text rows, so column 0 of the button row stays empty.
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
                // ProvideValue ignores its service provider, so null is passed; a key the
                // resources lack shows as the key text itself.
                removeButton.Text = (string)((global::Xamarin.Forms.Xaml.IMarkupExtension)translate).ProvideValue (null);

                // Takes the first scope in parentValues that knows LstDeliveryGroup.
                // InitializeComponent registers that name only on the page, the last entry, so for
                // these rows the page supplies the list. If no entry matches, deliveryGroupList
                // stays null.
                object deliveryGroupList = null;
                foreach (var parent in parentValues)
                {
                    // Only BindableObjects carry the name-scope attached property, so other
                    // entries are skipped.
                    var bindable = parent as global::Xamarin.Forms.BindableObject;
                    if (bindable == null)
                        continue;
                    var scope = global::Xamarin.Forms.Internals.NameScope.GetNameScope (bindable);
                    // An entry with no scope gives null here and the search goes on.
                    deliveryGroupList = scope?.FindByName ("LstDeliveryGroup");
                    if (deliveryGroupList != null)
                        break;
                }

                // The button's own context is switched to the list's BindingContext, which the
                // list inherits from the page. This lets the command path below resolve on the
                // page's model rather than on the shipment.
                removeButton.SetBinding (global::Xamarin.Forms.BindableObject.BindingContextProperty, new global::Xamarin.Forms.Binding ("BindingContext", source: deliveryGroupList));
                removeButton.SetBinding (global::Xamarin.Forms.Button.CommandProperty, new global::Xamarin.Forms.Binding ("SwitchDeliveryGroupCommand"));
                // The parameter comes from the row grid's BindingContext, the shipment, because
                // the button's own context no longer points at it.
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
            /// <summary>
            /// Used when a row loads to reach LstPending, whose BindingContext the add button
            /// adopts.
            /// </summary>
            internal ShipmentsPage root;

            /// <summary>
            /// Each call builds a new cell: six star rows for text, a 40-high seventh row for the
            /// button, and the same two columns as the delivery-group row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var item = new Grid { StyleId = "Item", Padding = new Thickness(5) };
                for (int row = 0; row < 6; row++)
                    item.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                item.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                item.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var iconView = new IconView { Foreground = Color.Accent, Source = "person_40.png" };
                // Add(view, 0, 0) puts the icon at column 0, row 0, so the span covers the AWB,
                // name and mobile rows.
                Grid.SetRowSpan(iconView, 3);
                item.Children.Add(iconView, 0, 0);

                // Computed once and shared by the four large labels.
                double large = Device.GetNamedSize(NamedSize.Large, typeof(Label));
                var awbLabel = new Label { FontSize = large, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                var nameLabel = new Label { FontSize = large, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                var lblMobile = new Label { FontSize = large, TextColor = Color.Accent, FontAttributes = FontAttributes.Italic };
                var lblTel1 = new Label { FontSize = large, TextColor = Color.Accent, FontAttributes = FontAttributes.Italic };
                var addressLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                var instructionsLabel = new Label { FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation };
                // The two arrays pair by index: entry i binds labels[i] to paths[i] and places it
                // in row i. For example, AWB goes to row 0 and SpecialInstructions to row 5. Both
                // arrays must keep the same length and order.
                string[] paths = { "AWB", "ConsigneeName", "Mobile", "Tel1", "Address1", "SpecialInstructions" };
                Label[] labels = { awbLabel, nameLabel, lblMobile, lblTel1, addressLabel, instructionsLabel };
                for (int row = 0; row < labels.Length; row++)
                {
                    labels[row].SetBinding(Label.TextProperty, paths[row]);
                    // This Add overload takes the column first, then the row.
                    item.Children.Add(labels[row], 1, row);
                }

                // As in the delivery-group rows, the button runs the page model's command with the
                // row's shipment.
                var addButton = new Button { Text = (string)((IMarkupExtension)new TranslateExtension { Text = "ShipmentsPage_AddToGroup" }).ProvideValue(null) };
                // root.LstPending is read only when a row loads, after InitializeComponent has set
                // it. This gives the same wiring as the delivery-group button, without a
                // name-scope search.
                addButton.SetBinding(BindingContextProperty, new Binding("BindingContext", source: root.LstPending));
                addButton.SetBinding(Button.CommandProperty, new Binding("SwitchDeliveryGroupCommand"));
                // The row's shipment is passed as the parameter, read from the grid because the
                // button's own context is now the list's.
                addButton.SetBinding(Button.CommandParameterProperty, new Binding("BindingContext", source: item));
                // Row 6 is the 40-high row added after the six text rows.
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
            /// <summary>
            /// Supplies the page's CreateCompletedShipmentTemplate when a row loads.
            /// </summary>
            internal ShipmentsPage root;

            /// <summary>
            /// Each row gets a fresh DataTemplate, and CreateContent runs its factory, giving a
            /// CreateShipmentCell with ok_40.png.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateCompletedShipmentTemplate().CreateContent();
        }

        /// <summary>
        /// The not-delivered list's row.
        /// </summary>
        private sealed class NotDeliveredRowTemplate
        {
            internal object[] parentValues;
            internal ShipmentsPage root;

            /// <summary>
            /// Same as the delivered row, but CreateShipmentCell is given cancel_40.png.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateCancelledShipmentTemplate().CreateContent();
        }
    }
}
