/*
 * Builds a fixed three-entry sample list for a data-entry page. The same three SampleModel
 * instances are exposed both one by one as Item1 to Item3 and together in Items, so the list and
 * the named properties share objects.
 */
using System;
using System.Collections.ObjectModel;

namespace DalleVik.Portable.PageModels
{
	public class SampleDataEntryListPageModel : PageModelBase
	{
		ObservableCollection<SampleModel> items;
		public ObservableCollection<SampleModel> Items
		{
			get { return this.items; }
			// A change is raised only when the reference differs: assigning the same instance is
			// silent, and edits inside an item are not reported by this setter.
			set 
			{ 
				if (this.items != value) {
					this.items = value;
					this.RaisePropertyChanged ();
				}
			}
		}

		SampleModel item1;
		public SampleModel Item1
		{
			get { return this.item1; }
			set { 
				if (this.item1 != value) {
					this.item1 = value;
					this.RaisePropertyChanged ();
				}
			}
		}

		SampleModel item2;
		public SampleModel Item2
		{
			get { return this.item2; }
			set { 
				if (this.item2 != value) {
					this.item2 = value;
					this.RaisePropertyChanged ();
				}
			}
		}

		SampleModel item3;
		public SampleModel Item3
		{
			get { return this.item3; }
			set { 
				if (this.item3 != value) {
					this.item3 = value;
					this.RaisePropertyChanged ();
				}
			}
		}

		public SampleDataEntryListPageModel()
		{
			this.Item1 = new SampleModel {
				Title = "Service Performed", 
				Input = "Placeholder 1",
				Date = default(DateTime), 
				SomeNumber = "123"
			};

			this.Item2 = new SampleModel {
				Title = "Nickname", 
				Input = "Placeholder 2",
				Date = default(DateTime), 
				SomeNumber = "123"
			};

			this.Item3 = new SampleModel {
				Title = "Booger", 
				Input = "Placeholder 3",
				Date = default(DateTime), 
				SomeNumber = "123"
			};

			// Filled after the three items exist, so the list holds them in Item1, Item2, Item3
			// order.
			this.Items = new ObservableCollection<SampleModel> ();
			this.Items.Add (this.Item1);
			this.Items.Add (this.Item2);
			this.Items.Add (this.Item3);
		}
	}
}
