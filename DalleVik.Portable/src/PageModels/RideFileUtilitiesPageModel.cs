/*
 * Lists ride log files from the public file system and offers two actions per file: mailing its
 * text or drawing its track on the map. The constructor fills RideFiles once. A view passes a
 * chosen name to ShowRideUtilityCommand, whose action sheet calls MailLogFile or RenderRide, and
 * both reopen the file by that bare name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Acr.UserDialogs;
using Acr.XamForms.Mobile.IO;
using Lotz.Xam.Messaging;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;
using System.Threading.Tasks;
using System.IO;

namespace DalleVik.Portable.PageModels
{
	public class RideFileUtilitiesPageModel : PageModelBase
	{
		readonly IFileSystem fileSystem;
		CommandEx showRideUtilityCommand;
		private IMapOperations mapOperations;

		private ObservableCollection<string> rideFiles;

		/// <summary>
		/// Built on first access and reused; the argument is cast to string, so it must be a file
		/// name such as an entry of RideFiles.
		/// </summary>
		public CommandEx ShowRideUtilityCommand { get { return this.showRideUtilityCommand ?? (this.showRideUtilityCommand = new CommandEx (arg => {
			this.DialogService.ActionSheet (
				new ActionSheetConfig()
					.SetTitle ("Ride Utilities")
					.Add ("Mail this ride log", async () => await this.MailLogFile ((string)arg))
					.Add ("Render this ride", async () => await this.RenderRide ((string)arg))
					.Add ("Cancel")
			);
		}, "ShowRideUtilityCommand")); } }

		async Task RenderRide(string rideFile)
		{
			try
			{
				var logParser = new SkobblerLogFileParser(this.fileSystem);
				List<PositionDetail> decodedList = await logParser.ParseFile(rideFile);

				var trackLine = new PolyLine ();
				trackLine.LineType = LineType.TrackedRide;

				foreach (var item in decodedList) {
					trackLine.Coordinates.Add (
						new GeoCoordinate (item.Latitude, item.Longitude));
				}
				this.mapOperations.AddPolyLine(trackLine);

				// The line is already added before this step; with an empty parse result the index
				// throws and the catch ends the method quietly.
				this.mapOperations.MapCenterCoordinate = trackLine.Coordinates [0];
			}
			catch (Exception) {
			}
		}

		async Task MailLogFile(string rideFile)
		{
			var rideFilePromptResult = 
				await this.DialogService.PromptAsync ("Send to who?", text: "");

			// Only a confirmed prompt continues, and the typed text is used as-is as the
			// recipient.
			if (rideFilePromptResult.Ok) {
				var stream = await this.fileSystem.Public.GetFile (rideFile).OpenReadAsync ();

				// The whole file is buffered in one array sized from the stream length, then
				// decoded as UTF-8 with surrounding whitespace trimmed.
				var writer = new byte[stream.Length];

				await stream.ReadAsync (writer, 0, (int)stream.Length);

				var sendThis = Encoding.UTF8.GetString (writer, 0, writer.Length).Trim ();

				var emailMessenger = MessagingPlugin.EmailMessenger;
				// If the device cannot send mail, nothing is sent and no message is shown.
				if (emailMessenger.CanSendEmail) {
					var emailMessage = new EmailMessageBuilder ()
						.To (rideFilePromptResult.Text)
						.Subject ("Ride file:" + rideFile)
						.Body (sendThis)
						.Build ();

					emailMessenger.SendEmail (emailMessage);
				}
			}
		}

		public ObservableCollection<string> RideFiles {
			get { return this.rideFiles; }
			private set { 
				if (this.rideFiles != value) {
					this.rideFiles = value;
					this.RaisePropertyChanged ();
				}
			}
		}

		public RideFileUtilitiesPageModel(
			IFileSystem fileSystem, 
			IMapOperations mapOperations)
		{
			this.RideFiles = new ObservableCollection<string> ();
			this.mapOperations = mapOperations;
			this.fileSystem = fileSystem;

			var filesInDir = this.fileSystem.Public.Files;
			foreach (var item in filesInDir) {
				var filename = Path.GetFileName (item.FullName);
				// Case-sensitive match: ride1.gpx and ride1.log are kept, but ride1.sim.log and
				// ride1.txt are not; only the name without its directory is stored.
				if (filename.EndsWith (".gpx") ||
					filename.EndsWith (".log")) {
					if (!filename.EndsWith (".sim.log")) {
						this.RideFiles.Add (filename);
					}
				}
			}
		}
	}
}
