/*
 * Chooses the row template for each item in a new-post list by the runtime type of the model
 * wrapped in it. The constructor builds six templates once, and the selector hands back the same
 * instance for every item of a matching type. Each template factory builds the type-specific cell,
 * takes its Container grid, drops that grid's last row and nests it inside a new NewPostCell.
 * Model types with no dedicated template get a plain NewPostCell.
 */
using DalleVik.Portable.Controls;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.V2;
using DalleVik.Portable.PageModels;
using DalleVik.Portable.PageModels.Base;
using DalleVik.Portable.Services;
using Xamarin.Forms;
using RideRecording = DalleVik.Portable.Models.RideRecording;

namespace DalleVik.Portable.Pages
{
    public class NewPostDataTemplateSelector : DataTemplateSelector
	{
		private readonly DataTemplate plannedRideTemplate;
		private readonly DataTemplate v2PlannedRideTemplate;
		private readonly DataTemplate rideRecordingTemplate;
		private readonly DataTemplate waypointTemplate;
		private readonly DataTemplate collectionTemplate;
		private readonly DataTemplate geofenceTemplate;

		public NewPostDataTemplateSelector()
		{
			// Each factory runs whenever Xamarin.Forms instantiates the template for a row, so
			// every row gets its own cell and nested grid.
			rideRecordingTemplate = new DataTemplate(() => CreateRideRecordingTemplate());
			geofenceTemplate = new DataTemplate(() => CreateGeofenceTemplate());
			plannedRideTemplate = new DataTemplate(() => CreatePlannedRideTemplate());
			v2PlannedRideTemplate = new DataTemplate(() => CreateV2PlannedRideTemplate());
			waypointTemplate = new DataTemplate(() => CreateWaypointTemplate());
			collectionTemplate = new DataTemplate(() => CreateCollectionTemplate());			
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			if(item == null)
            {
				return null;
            }
			// Items must be SelectableListItem<ModelBase>, or the cast throws. Types are compared
			// exactly, so a subclass of a listed model falls through to the default template.
			var modelType = ((SelectableListItem<ModelBase>) item).TModelBase.GetType();

			if (modelType == typeof(RideRecording))
            {
				return rideRecordingTemplate;
            }
			else if (modelType == typeof(Waypoint))
            {
				return waypointTemplate;
            }
			else if (modelType == typeof(Collection))
            {
				return collectionTemplate;
            }
			else if (modelType == typeof(Geofence))
            {
				return geofenceTemplate;
            }
			else if (modelType == typeof(Models.PlannedRide))
            {
				return plannedRideTemplate;
            }
			else if (modelType == typeof(Models.V2.PlannedRide))
			{
				return v2PlannedRideTemplate;
			}
			else
			{
				// A new DataTemplate is created on every call here, unlike the cached templates
				// above.
				return new DataTemplate(() => new NewPostCell());
			}
		}

		private ViewCell CreateRideRecordingTemplate()
		{
			var rideRecordingCell = new RideRecordingCell<Models.RideRecording>(null, true);
			var rideRecordingGrid = rideRecordingCell.Container;
			

			return InsertBaseGridIntoNewPostGrid(rideRecordingGrid);
		}
		private ViewCell CreateGeofenceTemplate()
		{
			var geofenceCell = new GeofenceCell<Geofence>(null, true);
			var geofenceGrid = geofenceCell.Container;
			

			return InsertBaseGridIntoNewPostGrid(geofenceGrid);
		}
		private ViewCell CreateCollectionTemplate()
		{
			var collectionCell = new CollectionCell<Collection>(null, true);
			var collectionGrid = collectionCell.Container;
			

			return InsertBaseGridIntoNewPostGrid(collectionGrid);
		}

		private ViewCell CreatePlannedRideTemplate()
		{
			var plannedRideCell = new PlannedRideCell<Models.PlannedRide>(null, true);
			var plannedRideGrid = plannedRideCell.Container;
			

			return InsertBaseGridIntoNewPostGrid(plannedRideGrid);
		}

		private ViewCell CreateV2PlannedRideTemplate()
		{
			var v2PlannedRideCell = new PlannedRideCell<Models.V2.PlannedRide>(null, true);
			var v2PlannedRideGrid = v2PlannedRideCell.Container;


			return InsertBaseGridIntoNewPostGrid(v2PlannedRideGrid);
		}

		private ViewCell CreateWaypointTemplate()
		{
			// The location service is resolved again each time a waypoint row is instantiated.
			var locationService = AppIoC.Resolve<ILocationService>();
			var waypointCell = new WaypointCell<Waypoint>(null, locationService, true);
			var waypointGrid = waypointCell.Container;
			

			return InsertBaseGridIntoNewPostGrid(waypointGrid);
		}

		private ViewCell InsertBaseGridIntoNewPostGrid(Grid baseCellGrid)
		{
			// The base grid must have at least one row definition, or RemoveAt throws.
			baseCellGrid.RowDefinitions.RemoveAt(baseCellGrid.RowDefinitions.Count - 1);

			var newCell = new NewPostCell();

			// This relies on NewPostCell's view containing a Grid named "NewCellContent". If that
			// grid is not found, the Add below fails.
			var cellContent = newCell.View.FindByName<Grid>("NewCellContent");
			// The base grid is placed in column 0, row 0 of the host grid.
			cellContent.Children.Add(baseCellGrid, 0, 0);

			return newCell;
		}
	}
}
