using Xamarin.Forms;

namespace DalleVik.Portable
{
    /// <summary>
    /// Responsible for configuring the background images. Eg. background, clouds, trees
    /// </summary>
	public static class Background
	{
        /// <summary>
        /// Gets the background plates.
        /// </summary>
        /// <returns>The background plates.</returns>
        /// <param name="isInTabbedView">If set to <c>true</c> is in tabbed view.</param>
		public static BackgroundPlate[] GetBackgroundPlates(bool isInTabbedView = true)
		{
            // The cropped sky is the default because isInTabbedView defaults to true.
            var backgroundCloudImage = "DalleVik.Portable.Resources.BackgroundCropped.png";
            if (!isInTabbedView)
            {
                backgroundCloudImage = "DalleVik.Portable.Resources.Background.png";
            }

			// Only the GEM edition gets the second tree plate; every other edition gets the sky
			// plate alone. Each call builds a new array, so a caller changing it affects no other
			// screen.
			return AppConfig.AppSku == AppSku.GEM
				? new[] {
                new BackgroundPlate { Source = ImageSource.FromResource (backgroundCloudImage) },
                    new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.BackgroundTrees.png"), Anchor = new Point(0.5, 1), Fit = BackgroundPlateFit.FitHorizontally }
				}

                : new[] {
                    new BackgroundPlate { Source = ImageSource.FromResource (backgroundCloudImage) },
                };
		}

        /// <summary>
        /// Gets the background overlay picture.
        /// </summary>
        /// <returns>The background standard.</returns>
        public static BackgroundPlate[] GetBackgroundStandard()
        {
            // Always the full sky, whatever the tab state, fitted horizontally.
            return new[] {
                new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.Background.png"), Fit = BackgroundPlateFit.FitHorizontally }
            };
        }

        /// <summary>
        /// Gets the background plates for EV Dashboard
        /// </summary>
        /// <returns>The EV dashboard background plates.</returns>
        public static BackgroundPlate[] GetEVDashboardPlates()
        {
            // Uses the cropped sky regardless of tabs, and is the only plate here fitted
            // vertically.
            return new[] {
                new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.BackgroundCropped.png"), Fit = BackgroundPlateFit.FitVertically },
                new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.BackgroundFunnel.png"), Anchor = new Point(0.812, 1), Fit = BackgroundPlateFit.FitHorizontally },
                new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.BackgroundTreesFaded.png"), Anchor = new Point(0.5, 1), Fit = BackgroundPlateFit.FitHorizontally },
            };
        }

        /// <summary>
        /// Gets the clouds backgound plates for EV Dashboard.
        /// </summary>
        /// <returns>The evdashboard cloud plates.</returns>
        public static BackgroundPlate[] GetEVDashboardCloudPlates()
        {
            // Takes Trees.png, a different resource from the BackgroundTrees.png used above.
            return new[] {
                new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.Background.png"), Fit = BackgroundPlateFit.FitHorizontally },
                new BackgroundPlate { Source = ImageSource.FromResource ("DalleVik.Portable.Resources.Trees.png"), Anchor = new Point(0.5, 1), Fit = BackgroundPlateFit.FitHorizontally },
            };
        }
	}
}
