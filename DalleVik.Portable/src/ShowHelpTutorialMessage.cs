using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public class ShowHelpTutorialMessage
    {
        /// <summary>
        /// Handles messages that request the app to init a particular tutorial
        /// </summary>
        /// <param name="t"></param>
        /// <param name="movingBackward"></param>
        public ShowHelpTutorialMessage(DynamicTutorial t, bool movingBackward = false)
        {
            Tutorial = t;
            MovingBackward = movingBackward;
        }

        public DynamicTutorial Tutorial { get; set; }
        public bool MovingBackward { get; set; }
    }
}
