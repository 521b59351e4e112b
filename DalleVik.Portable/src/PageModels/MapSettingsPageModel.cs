/*
 * Shows the map's selected base layer and offers a command that opens the layer picker. The
 * constructor and Refresh both run the navigation handler with null arguments, and a Clear
 * navigation runs it too. Each of these copies map.SelectedLayer into BaseLayer.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

using Splat;

using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

#endregion


namespace DalleVik.Portable.PageModels
{
	public class MapSettingsPageModel : PageModelBase, IEnableLogger
	{
		private readonly IMapOperations map;

		private BaseLayer baseLayer;
		public BaseLayer BaseLayer
		{
			get { return baseLayer; }
			private set
			{
				// Setting the same instance again raises no change notification.
				if (baseLayer == value) return;
				baseLayer = value;
				RaisePropertyChanged();
			}
		}


		public CommandEx ChooseBaseLayer
		{
			get
			{
				// Each read of this property builds a new command instance.
				return new CommandEx(() => NavigateTo<MapLayerPageModel>());
			}
		}


		public MapSettingsPageModel(IMapOperations mapOps)
		{
			map = mapOps;
			Refresh();
		}

		public void Refresh()
		{
			// The task is stored in OnNavigatedToStatus rather than awaited.
			OnNavigatedToStatus = OnNavigatedTo(null);
		}

		protected async override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			if (navEventArgs == null || navEventArgs.PageModelNavigationMode == PageModelNavigationMode.Clear)
			{
				// A null selected layer leaves BaseLayer at its previous value.
				if (map.SelectedLayer != null)
				{
					this.Log().Debug("Refresh MapSettingsPageModel " + map.SelectedLayer.Path);
					BaseLayer = map.SelectedLayer;
				}
			}

			await Task.Delay(0);
		}
	}
}
