/*
 * Drives a firmware update of the Bluetooth link through a page model that exposes progress and
 * status flags for binding. The Reflash command starts ReflashLink on a background task.
 * TryReflashLink then runs four steps in order: read the current link version to pick the target
 * image, request programming mode, stream the embedded image in 64-byte chunks, and request exit
 * from programming mode. The shared fields selectedFirmware and selectedVersion are set in the
 * first step and read by the later ones, so that step must run first. Every exchange with the
 * device goes through the injected ILinkDataHandler.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

using Acr.UserDialogs;
using Splat;

using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Utilities;


namespace DalleVik.Portable.PageModels
{
    public class BluetoothReflashTestPageModel : PageModelBase, IEnableLogger
    {
        /// <summary>
        /// Manifest resource names of the two embedded firmware images; each must match an embedded
        /// resource exactly or GetManifestResourceStream finds nothing.
        /// </summary>
        private const string NewLinkFirmware = "DalleVik.Portable.Resources.consbt-v1.1.6.bin";
        private const string OldLinkFirmware = "DalleVik.Portable.Resources.consbt-v1.1.4=odomFix.bin";

        private const string NewFirmwareVersion = "1.1.6";
        private const string OldFirmwareVersion = "1.1.4";

        /// <summary>
        /// The version the link must report once it is in programming mode; TryRequestReflashStart
        /// counts the start as successful only if the version read after the request equals this
        /// value.
        /// </summary>
        private const string ReflashVersion = "1.4.0";

        /// <summary>
        /// Set by SetLinkUpgradeVersion before any chunk is read; ReadBinFileInChunks opens this
        /// resource and TryRequestReflashEnd compares the final version to selectedVersion.
        /// </summary>
        private string selectedFirmware;
        private string selectedVersion;

        /// <summary>
        /// Chunk count for the current run. It is reset to 0 at the start and end of ReflashLink
        /// and incremented once per acknowledged chunk.
        /// </summary>
        private int counter = 0;


        private ILinkDataHandler linkDataHandler;

        public BluetoothReflashTestPageModel(ILinkDataHandler linkDataHandler) : base()
        {
            this.linkDataHandler = linkDataHandler;


            // Set default value
            IsConnecting = false;
            IsDisconnecting = false;
            ReflashPercentComplete = 0.0;
        }


        private double reflashPercentComplete;
        public double ReflashPercentComplete 
        {
            get { return reflashPercentComplete; }
            set
            {
                if (reflashPercentComplete == value)
                    return;
                
                reflashPercentComplete = value;
                RaisePropertyChanged();
            }
        }


        private bool isConnecting;
        public bool IsConnecting
        {
            get { return isConnecting; }
            set
            {
                if (isConnecting == value)
                    return;
                
                isConnecting = value;
                RaisePropertyChanged();
            }
        }

        private bool isUpdating;
        public bool IsUpdating
        {
            get { return isUpdating; }
            set
            {
                if (isUpdating == value)
                    return;
                
                isUpdating = value;
                RaisePropertyChanged();
            }
        }



        private bool isDisconnecting;
        public bool IsDisconnecting
        {
            get { return isDisconnecting; }
            set
            {
                if (isDisconnecting == value)
                    return;
                
                isDisconnecting = value;
                RaisePropertyChanged();
            }
        }

        private bool isReflashSuccess;
        public bool IsReflashSuccess 
        {
            get { return isReflashSuccess; }
            set
            {
                if (isReflashSuccess == value)
                    return;

                isReflashSuccess = value;
                // IsReflashSuccessMessage is computed from this flag, so its change is raised here
                // too, or bound text would stay stale.
                RaisePropertyChanged("IsReflashSuccessMessage");
                RaisePropertyChanged();
            }
        }

        private bool isReflashComplete;
        public bool IsReflashComplete
        {
            get { return isReflashComplete; }
            set
            {
                if (isReflashComplete == value)
                    return;

                isReflashComplete = value;
                RaisePropertyChanged();
            }
        }


        private string fileSize;
        public string FileSize 
        { 
            get { return fileSize; }
            set
            {
                if (string.Equals(fileSize, value, StringComparison.Ordinal))
                    return;

                fileSize = value;
                RaisePropertyChanged();
            }
        }


        public string IsReflashSuccessMessage 
        {
            get { return IsReflashSuccess ? "UPDATE SUCCESS!" : "UPDATE FAILURE. \nPlease restart your vehicle, wait several seconds and try again."; }
        }


        public CommandEx Reflash
        {
            get { 
                // Builds a new CommandEx on every read; each execution calls ReflashLink, which
                // returns at once and does its work on a background task.
                return new CommandEx(() => ReflashLink(), "Reflash");
            }
        }


        private void GetVersionNumber()
        {
            #pragma warning disable 4014
            // Fire-and-forget: the version returned here is discarded.
            Task.Run(async () => {
                await linkDataHandler.RequestVersion();
            });
            #pragma warning restore 4014
        }


        private void ReflashLink()
        {
#pragma warning disable 4014
            // Not awaited, so the command returns immediately while the update runs. The flags are
            // reset first so that a second run starts from a clean state.
            Task.Run(async () => 
            {
                IsReflashSuccess = false;
                IsReflashComplete = false;
                IsConnecting = true;
                IsUpdating = false;
                IsDisconnecting = false;
                ReflashPercentComplete = 0;
                counter = 0;

                try
                {
                    // Any exception from the sequence is logged below and leaves IsReflashSuccess
                    // false, so the UI shows the failure message.
                    IsReflashSuccess = await TryReflashLink();
                }
                catch (Exception e)
                {
                    this.Log().Info("Update exception thrown" + e.ToString());
                }

                counter = 0;
                // Runs whether the sequence succeeded, failed or threw. It clears every phase
                // flag, including one left set by an early return in TryReflashLink.
                IsReflashComplete = true;
                IsConnecting = false;
                IsUpdating = false;
                IsDisconnecting = false;
            }
            );
#pragma warning restore 4014
        }


        private async Task SetLinkUpgradeVersion()
        {
            string version = string.Empty;
            try
            {
                // If the request throws, version stays empty and falls to the else branch, so the
                // target is then the new image.
                version = await linkDataHandler.RequestVersion();
            }
            catch (Exception e)
            {
                this.Log().Info("GET VERSION NUMBER FAILED: " + e.ToString());
            }

            // Toggles between the two images: a link on 1.1.6 is sent 1.1.4, and a link on any
            // other version (or an unreadable one) is sent 1.1.6.
            if (version == NewFirmwareVersion)
            {
                selectedFirmware = OldLinkFirmware;
                selectedVersion = OldFirmwareVersion;
            }
            else
            {
                selectedFirmware = NewLinkFirmware;
                selectedVersion = NewFirmwareVersion;
            }
        }


        private async Task<bool> TryReflashLink()
        {
            await SetLinkUpgradeVersion();

            // On an early return, IsConnecting or IsUpdating is left true; ReflashLink clears them
            // afterwards.
            if (!await TryRequestReflashStart())
                return false;

            IsConnecting = false;
            IsUpdating = true;

            if (!await SendUpdateChunks())
                return false;

            IsUpdating = false;
            IsDisconnecting = true;

            bool success =  await TryRequestReflashEnd();
            IsDisconnecting = false;
            IsUpdating = false;

            return success;
        }


        private async Task<bool> TryRequestReflashStart()
        {

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool success = false;
            // The 10-second limit is checked only between attempts. A single attempt can take
            // longer, because SendPowerCyclingMessage may wait 10 s after each of its two tries.
            while (!success && stopWatch.ElapsedMilliseconds < 10000)
            {
                string enterProgrammingMessage = "B0 5F 03 F9 02 00 00 EB";
                string programmingMessageReport = "B0 6F 03 F9 02 00 00 EB";

                string enterProgrammingVersion = await linkDataHandler.RequestVersion();
                this.Log().Info("TRY REFLASH");
                this.Log().Info("From version " + enterProgrammingVersion);
                this.Log().Info("To Version: " + selectedVersion + selectedFirmware);

                byte[] passiveResponse;
                try
                {
                    // A thrown exception is turned into a null response, which
                    // VerifyResponseMessage treats as failure, so the loop tries again while time
                    // remains.
                    passiveResponse = await SendPowerCyclingMessage(enterProgrammingMessage, programmingMessageReport, 10000);
                }
                catch (Exception e)
                {
                    this.Log().Info(e.ToString());
                    passiveResponse = null;
                }

                string afterEnterProgrammingVersion = await linkDataHandler.RequestVersion();

                this.Log().Info("Version after attempt to enter programming mode: " + afterEnterProgrammingVersion);

                // Both checks must pass: the reply must match the expected report byte for byte,
                // and the link must then report ReflashVersion.
                success = VerifyResponseMessage(passiveResponse, programmingMessageReport) && afterEnterProgrammingVersion == ReflashVersion;
                if (!success)
                {
                    this.Log().Info("Programming Failed on Start");
                }
            }

            this.Log().Info("ENTERING PROGRAMMING MODE");
            return success;
        }


        private async Task<bool> TryRequestReflashEnd()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            bool success = false;
            // Same retry loop as the start request, but here success means the link reports
            // selectedVersion again, which shows the new image is running.
            while (!success && stopWatch.ElapsedMilliseconds < 10000)
            {
                string programmingMessage = "B0 5F 03 F9 03 00 00 EB";
                string programmingMessageReport = "B0 6F 03 F9 03 00 00 EB";

                string enterProgrammingVersion = await linkDataHandler.RequestVersion();
                this.Log().Info("FINISHED TRYING REFLASH");
                this.Log().Info("From version " + enterProgrammingVersion);
                this.Log().Info("To Version: " + selectedVersion + selectedFirmware);

                byte[] passiveResponse;
                try
                {
                    passiveResponse = await SendPowerCyclingMessage(programmingMessage, programmingMessageReport, 10000);
                }
                catch (Exception e)
                {
                    this.Log().Info(e.ToString());
                    passiveResponse = null;
                }

                string afterEnterProgrammingVersion = await linkDataHandler.RequestVersion();

                this.Log().Info("Version after attempting to exit programming mode: " + afterEnterProgrammingVersion);

                success = VerifyResponseMessage(passiveResponse, programmingMessageReport) && afterEnterProgrammingVersion == selectedVersion;
                if (!success)
                {
                    this.Log().Info("Programming Failed on Exit");
                }
            }

            this.Log().Info("EXITED PROGRAMMING MODE");
            return success;
        }


        private async Task<bool> SendUpdateChunks()
        {
            int chunkCounter = 0;
            double chunkProgress;
            // The reader is lazy and reads one chunk at a time, so each chunk is fully sent before
            // the next is read from the stream.
            foreach (byte[] chunk in ReadBinFileInChunks(64))
            {
                bool sentChunk = await SendChunk(chunk, chunkCounter);

                // A single failed chunk aborts the whole transfer. There is no per-chunk retry at
                // this level beyond what RequestMessage does.
                if (!sentChunk)
                    return false;

                chunkProgress = (double)chunkCounter / counter;
                ReflashPercentComplete = chunkProgress;
                counter++;
                chunkCounter++;
            }

            return true;
        }



        /// <summary>
        /// Counts the bytes of the named resource by reading one byte at a time until ReadByte
        /// returns -1; for example, a 100-byte resource gives 100.
        /// </summary>
        private int ReadFileSize(string firmware)
        {
            var assembly = typeof(BluetoothReflashTestPageModel).GetTypeInfo().Assembly;
            Stream fileStream = assembly.GetManifestResourceStream(firmware);


            int counter = 0;
            int content;
            while ((content = fileStream.ReadByte()) != -1)
            {
                counter++;
            }

            return counter;
        }


        /// <summary>
        /// Yields the selected firmware in pieces of chunkSize bytes. With 64 and a 150-byte file,
        /// it yields 64, 64 and 22 bytes, then stops because 22 &lt; 64. With a 128-byte file, the
        /// third read returns 0 and ends via yield break. An empty file yields nothing, so
        /// SendUpdateChunks reports success without sending anything.
        /// </summary>
        private IEnumerable<byte[]> ReadBinFileInChunks(int chunkSize)
        {
            var assembly = typeof(BluetoothReflashTestPageModel).GetTypeInfo().Assembly;
            Stream fileStream = assembly.GetManifestResourceStream(selectedFirmware);

            // The same array is reused and overwritten on each full-size read, so a consumer must
            // finish with a chunk before asking for the next one.
            byte[] chunkBuffer = new byte[chunkSize];
            bool end = false;
            using (BinaryReader reader = new BinaryReader(fileStream))
            {
                while (!end)
                {
                    // read a chunk
                    int chunkLength = reader.Read(chunkBuffer, 0, chunkSize);
                    if (chunkLength == 0)
                        yield break;

                    // short block ? resize!
                    if (chunkLength != chunkSize)
                    {
                        // Only the last, partial chunk is copied into a right-sized array, so the
                        // packet carries no stale bytes left from the previous read.
                        byte[] smallerBuffer = new byte[chunkLength];
                        for (int i = 0; i < chunkLength; i++)
                        {
                            smallerBuffer[i] = chunkBuffer[i];
                        }

                        chunkBuffer = smallerBuffer;
                    }

                    // return chunk
                    yield return chunkBuffer;

                    //check eof
                    end = chunkLength < chunkSize;
                }
            }
        }


        private async Task<bool> SendChunk(byte[] chunk, int counter)
        {
            // The zero-based chunk index is passed along with the data, so chunks must be sent in
            // file order, starting at 0.
            var chunkMessage = LinkMessages.FormatReflashPacketRequest(chunk, counter);
            var chunkResponse = LinkMessages.ReflashPacketSuccess;
            byte[] response;

            try
            {
                response = await linkDataHandler.RequestMessage(chunkMessage, 2, 1, chunkResponse);
            }
            catch(Exception e)
            {
                this.Log().Info(e.ToString());
                response = null;
            }

            // The chunk counts as delivered only if the reply, once cleaned, equals
            // ReflashPacketSuccess exactly.
            if (response == null || !VerifyResponseMessage(response, chunkResponse))
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Makes up to two requests. After each null reply it waits powerCycleDelay ms, including
        /// after the second one, so with 10000 the waits alone add up to 20 s. An exception returns
        /// null at once, with no retry.
        /// </summary>
        private async Task<byte[]> SendPowerCyclingMessage(string message, string successMessage, int powerCycleDelay)
        {
            byte[] response = null;
            int counter = 0;
            while (response == null && counter < 2)
            {
                try
                {
                    response = await linkDataHandler.RequestMessage(message, 5, 10, successMessage);
                }
                catch (Exception e)
                {
                    this.Log().Info(e.ToString());
                    return null;
                }

                if (response != null)
                    break;

                await Task.Delay(powerCycleDelay);
                counter++;
            }

            return response;
        }


        private bool VerifyResponseMessage(byte[] response, string successMessage)
        {
            if (response == null)
                return false;
            // The expected string is converted with the handler's own BuildCleanMessageArray, so
            // both sides are compared in the same byte form; any difference in length or content
            // fails.
            byte[] cleanSuccessMessage = linkDataHandler.BuildCleanMessageArray(successMessage);

            return response.SequenceEqual(cleanSuccessMessage);
        }
    }
}
