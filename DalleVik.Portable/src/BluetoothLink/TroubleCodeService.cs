using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable.BluetoothLink
{
    /// <summary>
    /// Keeps the trouble codes the link reports, as the maintenance tab lists them: a code is active from when it is first
    /// reported, or its count changes, until the codes are shown; its dates are when it was first reported and last changed.
    /// </summary>
    public class TroubleCodeService
    {
        readonly Dictionary<string, (int Occurrences, TroubleCode Item)> byCode = new Dictionary<string, (int, TroubleCode)>();

        public TroubleCodeService(ILinkDataHandler linkDataHandler)
        {
            linkDataHandler.LinkStateChanged += (sender, e) =>
            {
                if (e.LinkData?.TroubleCodes == null)
                    return;
                lock (byCode)
                    foreach (var code in e.LinkData.TroubleCodes.ToList())
                    {
                        if (byCode.TryGetValue(code.Code, out var known) && known.Occurrences == code.Occurrences)
                            continue;
                        var item = known.Item ?? new TroubleCode { OccurrenceDateFirst = DateTime.Now };
                        item.Message = code.Code + ": " + code;
                        item.Active = true;
                        item.OccurrenceDateLast = DateTime.Now;
                        byCode[code.Code] = (code.Occurrences, item);
                    }
            };
        }

        public IReadOnlyList<TroubleCode> TroubleCodes
        {
            get { lock (byCode) return byCode.Values.Select(v => v.Item).ToList(); }
        }

        public int UnseenCount => TroubleCodes.Count(c => c.Active);

        public void MarkSeen()
        {
            foreach (var code in TroubleCodes)
                code.Active = false;
        }
    }
}
