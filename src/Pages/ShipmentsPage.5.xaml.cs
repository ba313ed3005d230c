namespace Runner.Dispatch.Lannevel.Pages
{
	public partial class ShipmentsPage : global::Xamarin.Forms.TabbedPage
	{

		private sealed partial class dv
		{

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
	}
}
