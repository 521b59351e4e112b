using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.BluetoothLink
{
    /// <summary>
    /// Keeps the trouble codes the link last reported; the count of unseen codes drops to zero once they are shown.
    /// </summary>
    public class TroubleCodeService
    {
        List<LinkTroubleCode> troubleCodes = new List<LinkTroubleCode>();
        bool seen;

        public TroubleCodeService(ILinkDataHandler linkDataHandler)
        {
            linkDataHandler.LinkStateChanged += (sender, e) =>
            {
                if (e.LinkData?.TroubleCodes == null)
                    return;
                var codes = e.LinkData.TroubleCodes.ToList();
                seen &= codes.Select(c => c.Code).SequenceEqual(troubleCodes.Select(c => c.Code));
                troubleCodes = codes;
            };
        }

        public IReadOnlyList<LinkTroubleCode> TroubleCodes => troubleCodes;

        public int UnseenCount => seen ? 0 : troubleCodes.Count;

        public void MarkSeen() => seen = true;
    }
}
