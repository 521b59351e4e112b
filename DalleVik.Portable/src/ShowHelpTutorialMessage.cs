using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class ShowHelpTutorialMessage
    {
        /// <summary>
        /// Handles messages that request the app to init a particular tutorial
        /// </summary>
        /// <param name="tutorial"></param>
        /// <param name="movingBackward"></param>
        public ShowHelpTutorialMessage(DynamicTutorial tutorial, bool movingBackward = false)
        {
            Tutorial = tutorial;
            MovingBackward = movingBackward;
        }

        public DynamicTutorial Tutorial { get; set; }
        public bool MovingBackward { get; set; }
    }
}
