/*
 * Records, for one vehicle VIN, whether each operation code is eligible, and can copy itself into
 * a new or existing instance.
 */
using System.Collections.Generic;
namespace DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations
{
    public class CodeEligibilities
    {
        public string Code { get; set; }
        public bool IsEligible { get; set; }

        public CodeEligibilities()
        {
        }
    }

    public class Eligibility
    {
        public string Vin { get; set; }
        public IEnumerable<CodeEligibilities> CodeEligibilities { get; set; }

        /// <summary>
        /// This is a shallow copy: the clone shares the same CodeEligibilities sequence, so edits
        /// to its items show in both.
        /// </summary>
        public Eligibility Clone()
        {
            var eligibilityClone = new Eligibility();
            PopulateClone(eligibilityClone);
            return eligibilityClone;
        }

        /// <summary>
        /// Only the references are assigned, so filling an existing instance overwrites both of its
        /// values.
        /// </summary>
        public void PopulateClone(Eligibility clone)
        {
            clone.Vin = Vin;
            clone.CodeEligibilities = CodeEligibilities;
        }
    }
}
