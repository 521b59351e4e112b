/*
 * Declares a page model that adds nothing to PageModelBase; its constructor is empty.
 */
using CommonMark;
using Newtonsoft.Json;
using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    public class OtherFeedbackPageModel : PageModelBase
    {
        public OtherFeedbackPageModel()
        {
        }
    }
}
