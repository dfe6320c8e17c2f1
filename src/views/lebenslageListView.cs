/*
 * Fills the list with life-situation guides. The list named by data.Funktion is downloaded, and on
 * the main thread each JSON entry is converted into a lebenlageItem and appended to Items.
 */
namespace Gem2Go.views {
	using gem2go.data;
	using gem2go.data.json;
	using gem2go.data.sql;
	using System.Collections.Generic;
	using Xamarin.Forms;

	/// <summary>
	/// List of life-situation guides without subtitles; tapping opens the guide (LebenslagenDetail).
	/// </summary>
	public class lebenslageListView : MasterListView {

		public lebenslageListView() : base(true) {
		}

		protected override bool ListHasSubtitle() {
			return false;
		}

		protected override Gem2GoHttpConnection.Gem2GoFunktion ItemTappedFunction() {
			return Gem2GoHttpConnection.Gem2GoFunktion.LebenslagenDetail;
		}

		protected override void loadListData(Gem2GoHttpConnection connection, ListLoadingData data) {
			// .Result blocks until the download finishes; a null list adds nothing.
			List<jsonLebenslageListItem> lebenslagelist = connection.getDataList<jsonLebenslageListItem>(data.Funktion.ToString()).Result;
			if (lebenslagelist != null) {
				Device.BeginInvokeOnMainThread(() => {
					foreach (var item in lebenslagelist) {
						lebenlageItem newItem = new lebenlageItem();
						newItem.loadFromJson(connection.Gnr, true, item);
						this.Items.Add(newItem);
					}
				});
			}
		}
	}
}
