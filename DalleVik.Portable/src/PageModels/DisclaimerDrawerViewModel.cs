using DalleVik.Portable.Models;
using DalleVik.Portable.Storage;

namespace DalleVik.Portable.PageModels
{
    /// <summary>
    /// The riding-area notice: OK records that it was seen (on the user, or for this run when there is no user) and closes the drawer.
    /// </summary>
    public class DisclaimerDrawerViewModel : DrawerViewModel
    {
        private readonly ISingletonRepository<User> userRepository;

        public static bool GuestHasSeenDisclaimer { get; private set; }

        public DisclaimerDrawerViewModel(ISingletonRepository<User> userRepository)
        {
            this.userRepository = userRepository;
        }

        public CommandEx AcknowledgeMessage => new CommandEx(async () =>
        {
            GuestHasSeenDisclaimer = true;
            if (await userRepository.Any())
                await userRepository.Upsert(u => u.HasSeenGemDisclaimer = true);
            CloseDrawerCommand.Execute(null);
        });
    }
}
