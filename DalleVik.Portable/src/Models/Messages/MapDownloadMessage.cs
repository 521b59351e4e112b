namespace DalleVik.Portable.Models.Messages
{
    /// <summary>
    /// Message to tie the result of a map download to the offline map selected
    /// </summary>

    public class MapDownloadMessage
    {
       

        /// <summary>
        /// Pairs the download status with its offline map. errorMessage is stored as passed,
        /// including null.
        /// </summary>
        public MapDownloadMessage(OfflineMap map, DownloadStatus status, string errorMessage)
        {
            Map = map;
            Status = status;
            ErrorMessage = errorMessage;
        }
        

        /// <summary>
        /// Offline map associated with the status
        /// </summary>
        public OfflineMap Map { get; set; }

        public DownloadStatus Status { get; set; }

        public string ErrorMessage { get; set; }

    }
}
