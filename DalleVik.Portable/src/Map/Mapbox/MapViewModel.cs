/*
 * Holds the state a Mapbox map view binds to (camera targets, style, gesture switches, overlays
 * and callbacks the view supplies) and routes map gestures to a set of plugins. The longer
 * constructor keeps only enabled plugins and can start Initialize on a background thread.
 * Initialize sets up every plugin once, under a mutex, and then sets IsMapInitialized. The view
 * fills the delegate properties (GetLatLonFunc, UpdateViewPortAction, the callout functions and
 * the feature-detection functions) so that plugins and GetBounds can call back into it. Gesture
 * commands ask plugins in array order, and for most gestures they stop at the first plugin that
 * reports the event handled.
 */
namespace DalleVik.Portable.Map.Mapbox
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using Naxam.Controls.Forms;
	using Naxam.Mapbox;
	using DalleVik.Portable.Extensions;
	using DalleVik.Portable.Map.Animations;
	using DalleVik.Portable.Models;
	using DalleVik.Portable.PageModels;

	public class MapViewModel : INotifyPropertyChanged
	{
		private readonly IThreadInvocationHelper threadHelper;
		/// <summary>
		/// Serializes Initialize so that concurrent callers cannot initialize the plugins twice.
		/// </summary>
		private readonly SafeMutex initializeMutex = new SafeMutex();
		/// <summary>
		/// Cache for MapTouchesMovedCommand. Unlike the other command properties, this command is
		/// created once and then reused.
		/// </summary>
		private CommandEx mapTouchesMovedCommand;
		/// <summary>
		/// Gates the Debug.WriteLine tracing in Initialize.
		/// </summary>
		private bool showDebugInfo;

		public event PropertyChangedEventHandler PropertyChanged;

		public MapViewModel(IThreadInvocationHelper threadHelper)
		{
			this.threadHelper = threadHelper;
			// Set here so that MapStyle has a value before any binding reads it.
			MapStyle = GetDefaultStyle();
		}

		public MapViewModel(
			IThreadInvocationHelper threadHelper,
			MapPlugin[] candidatePlugins = null,
			bool initializeImmediately = true)
			: this(threadHelper)
		{
			// Disabled plugins are dropped. A null or all-disabled list leaves Plugins as an empty
			// array rather than null.
			var enabledPlugins = candidatePlugins?.Where(p => p.IsEnabled);

			Plugins = enabledPlugins?.Any() == true ? enabledPlugins.ToArray() : new MapPlugin[0];

			if (initializeImmediately)
			{
#pragma warning disable CS4014
				threadHelper.InvokeOnBackgroundThread(() => Initialize()).Forget();
#pragma warning restore CS4014
			}
		}

		/// <summary>
		/// Can be called more than once, because the flag is checked inside the lock: a second
		/// caller waits for the first to finish and then finds IsMapInitialized already true. Every
		/// plugin's Initialize task is started before any is awaited, so the tasks run
		/// concurrently. If any task fails, Task.WhenAll throws, IsMapInitialized stays false, and
		/// a later call initializes every plugin again.
		/// </summary>
		public async Task Initialize()
		{
			if (showDebugInfo)
			{
				Debug.WriteLine($"MapViewModel.Initialize(): Initializing...");
			}

			bool isLocked = false;

			try
			{
				isLocked = await initializeMutex.WaitAsync();

				if (!IsMapInitialized)
				{
					if (showDebugInfo)
					{
						Debug.WriteLine($"MapViewModel.Initialize(): Initializing map plugins...");
					}

					var initializationTasks = new List<Task>();

					foreach (var plugin in Plugins)
					{
						if (showDebugInfo)
						{
							Debug.WriteLine($"MapViewModel.Initialize(): Initializing map plugin '{plugin.GetType().FullName}'...");
						}

						initializationTasks.Add(plugin.Initialize(this));
					}

					if (showDebugInfo)
					{
						Debug.WriteLine($"MapViewModel.Initialize(): Waiting for map plugins to initialize...");
					}

					await Task.WhenAll(initializationTasks);

					IsMapInitialized = true;
				}
			}
			finally
			{
				// The lock is released only if WaitAsync reported it taken. A plugin failure still
				// reaches this release before the exception propagates.
				if (isLocked)
				{
					initializeMutex.Release();
				}
			}

			if (showDebugInfo)
			{
				Debug.WriteLine($"MapViewModel.Initialize(): Done.");
			}
		}

		#region Mapping Assistance

		/// <summary>
		/// Converts two view points into a Bounds by passing each one through GetLatLonFunc, which
		/// the view assigns, and returns null until that function is set. The coordinates are
		/// narrowed to float before conversion.
		/// </summary>
		public Bounds GetBounds(double x1, double y1, double x2, double y2)
		{
			if (GetLatLonFunc == null)
			{
				return null;
			}

			var topLeft = GetLatLonFunc((float)x1, (float)y1);
			var bottomRight = GetLatLonFunc((float)x2, (float)y2);

			return new Bounds(topLeft, bottomRight);
		}

		/// <summary>
		/// Replaces any animator that has the same Name and appends the new one. The old instance
		/// is disposed only when it is a different object. So re-adding an animator that is already
		/// present just moves it to the end of the collection without disposing it.
		/// </summary>
		public void AddLayerAnimator(params ILayerAnimator[] animatorsParam)
		{
			if (animatorsParam == null)
			{
				return;
			}

			foreach (var animators in animatorsParam)
			{
				var existingAnimator = layerAnimators.FirstOrDefault(a => a.Name == animators.Name);

				if (existingAnimator != null)
				{
					layerAnimators.Remove(existingAnimator);

					if (existingAnimator != animators)
					{
						existingAnimator?.Dispose();
					}
				}

				layerAnimators.Add(animators);
			}
		}

		/// <summary>
		/// Removes and disposes the animator for each given name. Names with no match are ignored.
		/// </summary>
		public void RemoveLayerAnimator(params string[] names)
		{
			if (names == null)
			{
				return;
			}

			foreach (var name in names)
			{
				var existingAnimator = layerAnimators.FirstOrDefault(a => a.Name == name);

				if (existingAnimator != null)
				{
					layerAnimators.Remove(existingAnimator);
					existingAnimator?.Dispose();
				}
			}
		}

		#endregion

		#region Fields / Properties

		/// <summary>
		/// Within this class it changes only through AddLayerAnimator and RemoveLayerAnimator.
		/// LayerAnimators exposes it as an IEnumerable.
		/// </summary>
		private readonly ObservableCollection<ILayerAnimator> layerAnimators = new ObservableCollection<ILayerAnimator>();

		CameraUpdate keyTargetCamera = new CameraUpdate();
		public CameraUpdate KeyTargetCamera
		{
			get { return keyTargetCamera; }
			set
			{
				// Every setter in this region returns early when the new value equals the current
				// one, so assigning the same value raises no PropertyChanged. For delegates this
				// check is delegate equality; for other objects it is their Equals.
				if (Equals(keyTargetCamera, value))
					return;

				keyTargetCamera = value;
				OnPropertyChanged();
			}
		}

		CameraUpdate fineTargetCamera = new CameraUpdate();
		public CameraUpdate FineTargetCamera
		{
			get { return fineTargetCamera; }
			set
			{
				if (Equals(fineTargetCamera, value))
					return;

				fineTargetCamera = value;
				OnPropertyChanged();
			}
		}

		Naxam.Controls.Forms.MapStyle mapStyle;
		public Naxam.Controls.Forms.MapStyle MapStyle
		{
			get { return mapStyle; }
			set
			{
				if (Equals(mapStyle, value))
					return;

				mapStyle = value;
				OnPropertyChanged();
			}
		}

		CameraState currentCamera = new CameraState(0, null, 0, 0, null);
		public CameraState CurrentCamera
		{
			get { return currentCamera; }
			set
			{
				if (Equals(currentCamera, value))
					return;

				currentCamera = value;
				OnPropertyChanged();
			}
		}

		bool allowsRotation;
		public bool RotationEnabled
		{
			get { return allowsRotation; }
			set
			{
				if (allowsRotation == value)
					return;

				allowsRotation = value;
				OnPropertyChanged();
			}
		}

		bool allowsTilt;
		public bool TiltEnabled
		{
			get { return allowsTilt; }
			set
			{
				if (allowsTilt == value)
					return;

				allowsTilt = value;
				OnPropertyChanged();
			}
		}

		bool allowsDoubleTap = true;
		public bool DoubleTapEnabled
		{
			get { return allowsDoubleTap; }
			set
			{
				if (allowsDoubleTap == value)
					return;

				allowsDoubleTap = value;
				OnPropertyChanged();
			}
		}

		bool allowsQuickZoom = true;
		public bool QuickZoomEnabled
		{
			get { return allowsQuickZoom; }
			set
			{
				if (allowsQuickZoom == value)
					return;

				allowsQuickZoom = value;
				OnPropertyChanged();
			}
		}

		ObservableCollection<MapOverlay> overlays = new ObservableCollection<MapOverlay>();
		public ObservableCollection<MapOverlay> Overlays
		{
			get { return overlays; }
			set
			{
				if (Equals(Overlays, value))
					return;

				overlays = value;
				OnPropertyChanged();
			}
		}

		Action<Position, double?, double?, bool, Action> updateViewPortAction;
		public Action<Position, double?, double?, bool, Action> UpdateViewPortAction
		{
			get { return updateViewPortAction; }
			set
			{
				if (Equals(UpdateViewPortAction, value))
					return;

				updateViewPortAction = value;
				OnPropertyChanged();
			}
		}

		bool isMapInitialized;
		public bool IsMapInitialized
		{
			get { return isMapInitialized; }
			set
			{
				if (isMapInitialized == value)
					return;

				isMapInitialized = value;
				OnPropertyChanged();
			}
		}

		bool isCompassVisible = true;
		public bool IsCompassVisible
		{
			get { return isCompassVisible; }
			set
			{
				if (isCompassVisible == value)
					return;

				isCompassVisible = value;
				OnPropertyChanged();
			}
		}

		bool hasSelectableFeatures;
		public bool HasSelectableFeatures
		{
			get { return hasSelectableFeatures; }
			set
			{
				if (hasSelectableFeatures == value)
					return;

				hasSelectableFeatures = value;
				OnPropertyChanged();
			}
		}

		bool recieveMapTouchesMovedEvents;
		public bool RecieveMapTouchesMovedEvents
		{
			get { return recieveMapTouchesMovedEvents; }
			set
			{
				if (recieveMapTouchesMovedEvents == value)
					return;

				recieveMapTouchesMovedEvents = value;
				OnPropertyChanged();
			}
		}

		bool updateCurrentCameraWhenPanning;
		public bool UpdateCurrentCameraWhenPanning
		{
			get { return updateCurrentCameraWhenPanning; }
			set
			{
				if (updateCurrentCameraWhenPanning == value)
					return;

				updateCurrentCameraWhenPanning = value;
				OnPropertyChanged();
			}
		}

		MapPlugin[] plugins;
		public MapPlugin[] Plugins
		{
			get { return plugins; }
			private set
			{
				if (Equals(Plugins, value))
					return;

				plugins = value;
				// The command properties read Plugins, so their bindings are told to re-read them
				// whenever the plugin set changes.
				OnPropertyChanged(nameof(CompassTappedCommand));
				OnPropertyChanged(nameof(MapTouchesMovedCommand));
				OnPropertyChanged(nameof(MapLongTappedCommand));
				OnPropertyChanged(nameof(MapPannedCommand));
				OnPropertyChanged(nameof(MapRotatedCommand));
				OnPropertyChanged();
			}
		}

		EventHandler<ILatLon> mapLongTapped;
		public EventHandler<ILatLon> MapLongTapped
		{
			get { return mapLongTapped; }
			set
			{
				if (Equals(MapLongTapped, value))
					return;

				mapLongTapped = value;
				// MapLongTappedCommand invokes this handler, so that command's binding is
				// refreshed as well.
				OnPropertyChanged(nameof(MapLongTappedCommand));
				OnPropertyChanged();
			}
		}

		IMapFunctions mapFunctions;
		public IMapFunctions MapFunctions
		{
			get { return mapFunctions; }
			set
			{
				if (Equals(mapFunctions, value))
					return;

				mapFunctions = value;
				OnPropertyChanged();
			}
		}

		MapView.ShowCalloutFunc showCallout;
		public MapView.ShowCalloutFunc ShowCallout
		{
			get { return showCallout; }
			set
			{
				if (Equals(showCallout, value))
					return;

				showCallout = value;
				OnPropertyChanged();
			}
		}

		MapView.HideCalloutFunc hideCallout;
		public MapView.HideCalloutFunc HideCallout
		{
			get { return hideCallout; }
			set
			{
				if (Equals(hideCallout, value))
					return;

				hideCallout = value;
				OnPropertyChanged();
			}
		}

		public IEnumerable<ILayerAnimator> LayerAnimators
		{
			get { return layerAnimators; }
		}

		/// <summary>
		/// Assigned by the view. GetBounds returns null while this is unset.
		/// </summary>
		Func<double, double, ILatLon> getLatLonFunc;
		public Func<double, double, ILatLon> GetLatLonFunc
		{
			get { return getLatLonFunc; }
			set
			{
				if (Equals(getLatLonFunc, value))
					return;

				getLatLonFunc = value;
				OnPropertyChanged();
			}
		}

		Func<IEnumerable<string>> getTrackedRideFeatureIDsInRectFunc;
		public Func<IEnumerable<string>> GetTrackedRideFeatureIDsInRectFunc
		{
			get { return getTrackedRideFeatureIDsInRectFunc; }
			set
			{
				if (Equals(getTrackedRideFeatureIDsInRectFunc, value))
					return;

				getTrackedRideFeatureIDsInRectFunc = value;
				OnPropertyChanged();
			}
		}
        
		Func<ILatLon, bool> areControlPointFeaturesInRectFunc;
		public Func<ILatLon, bool> AreControlPointFeaturesInRectFunc
		{
			get { return areControlPointFeaturesInRectFunc; }
			set
			{
				if (Equals(areControlPointFeaturesInRectFunc, value))
					return;

				areControlPointFeaturesInRectFunc = value;
				OnPropertyChanged();
			}
		}

		Func<ILatLon, MapFeature> getTrailSystemByCoordinateFunc;
		public Func<ILatLon, MapFeature> GetTrailSystemByCoordinateFunc
		{
			get { return getTrailSystemByCoordinateFunc; }
			set
			{
				if (Equals(getTrailSystemByCoordinateFunc, value))
					return;

				getTrailSystemByCoordinateFunc = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Map Event Async Commands

		/// <summary>
		/// Each read of this property, and of every other command property except
		/// MapTouchesMovedCommand, builds a new CommandEx. Plugins are asked in array order, and
		/// the first one that returns true consumes the tap.
		/// </summary>
		public CommandEx CompassTappedCommand =>
			new CommandEx(args =>
			{
				foreach (var plugin in Plugins)
				{
					if (plugin.CompassTapped())
					{
						break;
					}
				}
			});

		public CommandEx MapTouchesMovedCommand =>
			mapTouchesMovedCommand ?? (mapTouchesMovedCommand = new CommandEx(args =>
			{
				// The argument must be a Tuple<ILatLon, MapFeature>, because any other type makes
				// this cast throw.
				var argsParsed = (Tuple<ILatLon, MapFeature>)args;

				foreach (var plugin in Plugins)
				{
					if (plugin.MapTouchesMoved(argsParsed.Item1, argsParsed.Item2))
					{
						break;
					}
				}
			}));

		public CommandEx MapTappedCommand =>
			new CommandEx(async (args) =>
			{
				// Arguments of any other type are ignored rather than cast.
				if (args is Tuple<ILatLon, MapFeature> argsParsed)
				{
					if (Plugins != null)
					{
						// Every plugin gets BeforeMapTapped before any plugin receives MapTapped.
						// The MapTapped handlers are then awaited one at a time, so the second
						// plugin sees the tap only after the first returns false.
						foreach (var plugin in Plugins)
						{
							plugin.BeforeMapTapped();
						}

						foreach (var plugin in Plugins)
						{
							if (await plugin.MapTapped(argsParsed.Item1, argsParsed.Item2))
							{
								break;
							}
						}
					}
				}
			});

		public CommandEx MapLongTappedCommand =>
			new CommandEx(position =>
			{
				foreach (var plugin in Plugins)
				{
					if (plugin.MapLongTapped((ILatLon)position))
					{
						break;
					}
				}

				// Raised after the plugin loop, whether or not a plugin handled the long tap.
				MapLongTapped?.Invoke(this, (ILatLon)position);
			});

		public CommandEx MapPannedCommand =>
			new CommandEx(arg =>
			{
				// Pan and rotate notify every plugin, since there is no handled result to stop on.
				foreach (var plugin in Plugins)
				{
					plugin.MapPanned();
				}
			});

		public CommandEx MapRotatedCommand =>
			new CommandEx(arg =>
			{
				foreach (var plugin in Plugins)
				{
					plugin.MapRotated();
				}
			});

		#endregion

		/// <summary>
		/// Builds the style from the Mapbox configuration for the current app SKU and environment,
		/// using the owner id from AppConfig as the username.
		/// </summary>
		Naxam.Controls.Forms.MapStyle GetDefaultStyle()
		{
			var configuration = new MapboxConfiguration(AppConfig.AppSku, AppConfig.Environment);
			return new Naxam.Controls.Forms.MapStyle(
				styleId: configuration.MapboxBaseStyleId,
				username: AppConfig.MapboxOwnerId);
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name when no name is passed.
		/// </summary>
		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
