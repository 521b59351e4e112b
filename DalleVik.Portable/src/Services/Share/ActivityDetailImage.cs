namespace DalleVik.Portable.Services.Share
{
    /// <summary>
    /// An image shown on an activity's details page; IsFlyByUrl marks the fly-by video's picture.
    /// </summary>
    public class ActivityDetailImage
    {
        public string Url { get; set; }
        public bool IsFlyByUrl { get; set; }
    }
}
