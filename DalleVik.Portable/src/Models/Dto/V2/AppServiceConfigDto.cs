/*
 * A plain string-to-string dictionary that receives key/value configuration entries.
 */
using System.Collections.Generic;

namespace DalleVik.Portable.Models.Dto.V2
{
    public class AppServiceConfigDto : Dictionary<string, string>
    {
        public AppServiceConfigDto()
        {
        }
    }
}
