using Xamarin.Forms;

using Runner.Dispatch.Lannevel.Models;
using Runner.Dispatch.Lannevel.Helpers;
using Runner.Dispatch.Lannevel.Shared;

namespace Runner.Dispatch.Lannevel.Pages
{
	public partial class ShipmentsPage : TabbedPage
	{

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

	}

}
