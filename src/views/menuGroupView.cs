/*
 * Builds one menu group panel in Xamarin.Forms: an upper-cased heading above a three-column grid
 * of tiles, coloured by whether the group is the top-used block or a normal one. Callers construct
 * the view and then add tiles one at a time with AddMenuItem. Every tile shares a single tap
 * recognizer, whose handler raises OnMenuItemClicked with the tapped tile's Guid and this group's
 * ordering number. ClearMenuItems empties the grid, and GetMenuItems returns the tiles' Guids in
 * grid child order.
 */
using gem2go.data.sql;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gem2Go.views
{
	/// <summary>
	/// Payload of a tile tap, naming the tapped tile and the group it sits in.
	/// </summary>
	public class MenuItemClickedEventArgs : EventArgs
	{
		public Guid MenuGuid { get; set; }

		public int MenuGroupReihung { get; set; }
	}
	public class menuGroupView : ContentView
	{

		public delegate void MenuItemClicked(object sender, MenuItemClickedEventArgs e);
		public event MenuItemClicked OnMenuItemClicked;

		/// <summary>
		/// Set once by the constructor and copied into every click event, so listeners can tell
		/// groups apart.
		/// </summary>
		public int MenuGroupReihung { get; private set; }

		public enum GroupMode
		{
			TopUsed,Normal
		}

		/// <summary>
		/// Kept so AddMenuItem can hand it to each tile, which falls back to its colours.
		/// </summary>
		gem2go.data.sql.gemeindeKonfig instanceConfig;

		/// <summary>
		/// One recognizer serves all tiles, and the sender passed to Tapped identifies which tile
		/// was hit.
		/// </summary>
		TapGestureRecognizer gestureRecognizer;

		Grid menuItems;
		/// <summary>
		/// Chosen by mode in the constructor and passed to each tile as its last-resort text
		/// colour.
		/// </summary>
		Color fgColor;

		public menuGroupView (gem2go.data.sql.gemeindeKonfig instanceConfig, string groupName, int groupReihung, string groupColor, GroupMode mode)
		{
			this.instanceConfig = instanceConfig;

			var lblGroupName = LayoutSettings.getLayoutLabel(LayoutSettings.LabelLayout.LabelMenuGroup);
			// Transparent means "not configured". In TopUsed mode the config MenuTextColor
			// overrides the layout default. In Normal mode the precedence is groupColor, then
			// config MenuTextColor, then the layout default.
			switch (mode)
			{
				case GroupMode.TopUsed:
					fgColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.MenuColorTop);
					BackgroundColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.BackgroundMenuTop);
					lblGroupName.TextColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.MenuGroupTop);
					if (instanceConfig.getColor (instanceConfig.MenuTextColor) != Color.Transparent)
					{
						lblGroupName.TextColor = instanceConfig.getColor(instanceConfig.MenuTextColor);
					}
					break;
				case GroupMode.Normal:
					fgColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.MenuColor);
					BackgroundColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.BackgroundMenu);
					lblGroupName.TextColor = LayoutSettings.getLayoutColor (LayoutSettings.LayoutColor.MenuGroup);
					if (instanceConfig.getColor (groupColor) != Color.Transparent)
					{
						lblGroupName.TextColor = instanceConfig.getColor(groupColor);
					}
					else if (instanceConfig.getColor (instanceConfig.MenuTextColor) != Color.Transparent)
					{
						lblGroupName.TextColor = instanceConfig.getColor(instanceConfig.MenuTextColor);
					}
					break;
				default:
					break;
			}
			// A null name leaves the label text as the layout helper created it.
			if (groupName != null)
			{
				lblGroupName.Text = groupName.ToUpper ();
			}

			var lblGroupNameView = new AbsoluteLayout
			{
				Padding = new Thickness(0, 0, 0, 5),
				Children = { lblGroupName }
			};

			// Three equal columns, with rows created implicitly as AddMenuItem places tiles.
			menuItems = new Grid() {
				ColumnDefinitions = {
					new ColumnDefinition (),
					new ColumnDefinition (),
					new ColumnDefinition ()
				},
				RowSpacing = LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.MenuGroupBot)
			};

			var content = new StackLayout {
				Spacing = 15,
				Padding = new Thickness (LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingLeft), LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.MenuGroupTop), LayoutSettings.getLayoutWidth (LayoutSettings.LayoutWidth.ContentSpacingRight), LayoutSettings.getLayoutHeight (LayoutSettings.LayoutHeight.MenuGroupBot)),
				Children = { 
					lblGroupNameView,
					menuItems
				}
																							
			};

			this.MenuGroupReihung = groupReihung;

			this.Content = content;

			gestureRecognizer = new TapGestureRecognizer ();
			gestureRecognizer.Tapped += (MenuItem_Tapped);
		}


		void MenuItem_Tapped(object sender, EventArgs e)
		{
			// The cast holds because AddMenuItem attaches this recognizer only to menuItemView
			// tiles.
			menuItemView mnuItem = (menuItemView)sender;
			// With no subscriber the tap is dropped and no event args are built.
			if (this.OnMenuItemClicked != null)
			{
				MenuItemClickedEventArgs clickData = new MenuItemClickedEventArgs ();
				clickData.MenuGuid = mnuItem.MenuGuid;
				clickData.MenuGroupReihung = this.MenuGroupReihung;

				OnMenuItemClicked(sender, clickData);
			}                               
		}

		public void AddMenuItem(gem2go.data.sql.menuItem menuItem)
		{
			var itemView = new menuItemView(instanceConfig, menuItem, fgColor);
			itemView.GestureRecognizers.Add (gestureRecognizer);
			// The position comes from the child count before the add, so the grid fills row by
			// row. For example, counts 0, 1 and 2 map to columns 0, 1 and 2 of row 0, and a count
			// of 6 maps to column 0, row 2.
			menuItems.Children.Add (itemView, menuItems.Children.Count % 3, menuItems.Children.Count / 3);
		}

		public void ClearMenuItems()
		{
			// With the count back at zero, the next AddMenuItem starts again at column 0, row 0.
			menuItems.Children.Clear ();
		}
		public List<Guid> GetMenuItems()
		{
			// Casts every child, so the grid must hold only tiles added through AddMenuItem.
			return menuItems.Children.Select (mi => ((menuItemView)mi).MenuGuid).ToList<Guid>();
		}

		/// <summary>
		/// A tile is a stack of an icon image above a text label.
		/// </summary>
		public class menuItemView : ContentView
		{
			public Guid MenuGuid { get; set; }

			public menuItemView(gem2go.data.sql.gemeindeKonfig gmdConfig,gem2go.data.sql.menuItem menuItem, Color textColor)
			{
				// Background and border each use the tile's own colour first and the config colour
				// when that is Transparent.
				var kachelColor = menuItem.getColor(menuItem.BackgroundColor);
				if (kachelColor == Color.Transparent)
				{
					kachelColor = gmdConfig.GetBackgroundColor;
				}
				var borderColor = menuItem.getColor(menuItem.BorderColor);
				if (borderColor == Color.Transparent)
				{
					borderColor = gmdConfig.GetBorderColor;
				}
				var menuImage = new MenuImage(
					menuItem.IconImage,
					borderColor,
					kachelColor,
					menuItem.Text
				);

				var menuText = LayoutSettings.getLayoutLabel (LayoutSettings.LabelLayout.LabelMenuItem);
				// Text colour falls back in three steps: the tile's colour, then the config
				// MenuTextColor, then the group's fgColor.
				Color fontColor = menuItem.getColor (menuItem.MenuTextColor);
				if (fontColor == Color.Transparent)
				{
					fontColor = gmdConfig.getColor(gmdConfig.MenuTextColor);
				}
				if (fontColor == Color.Transparent)
				{
					fontColor = textColor;
				}
				menuText.TextColor = fontColor;
				menuText.Text = menuItem.Text;

				// This Guid is what the group's tap handler reports.
				this.MenuGuid = menuItem.KachelGid;

				StackLayout menuItemStack = new StackLayout
				{
					Children = { menuImage, menuText },

				};
				this.Content = menuItemStack;

			}

		}
	}
}
