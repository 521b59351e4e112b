/*
 * Top drawer view model with no services: it passes null for every base dependency and adds no
 * behaviour of its own.
 */
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.PageModels
{
    public class NoTopDrawerViewModel : TopDrawerViewModel
    {
        public NoTopDrawerViewModel()
            : base(null, null, null, null, null, null, null, null, null)
        {
        }
    }
}
