/*
 * Image, title and description for one tutorial page are fixed by the constructor; only
 * IsNewAdded, false unless passed, can change afterwards.
 */
namespace DalleVik.Portable.Models
{
    public class Tutorial
    {
        public Tutorial(string imgSource, string title, string description, bool isNewAdded = false)
        {
            ImageSource = imgSource;
            Title = title;
            Description = description;
            IsNewAdded = isNewAdded;
        }

        public string ImageSource { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public bool IsNewAdded { get; set; }
    }
}
