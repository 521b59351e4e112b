/*
 * Passes gauge state to the passcode entry page, optionally with a page state.
 */
using DalleVik.Portable.PageModels;

namespace DalleVik.Portable.Models
{
    public class EnterPasscodePageModelArguments
    {
        /// <summary>
        /// This form leaves PageState null, so the property is nullable; the two-argument form
        /// always gives it a value.
        /// </summary>
        public EnterPasscodePageModelArguments(GaugeState gaugeState) {
            GaugeStateInformation = gaugeState;
        }

        public EnterPasscodePageModelArguments(GaugeState gaugeState, PasscodePageState pageState)
        {
            GaugeStateInformation = gaugeState;
            PageState = pageState;
        }

        public GaugeState GaugeStateInformation { get; set; }

        public PasscodePageState? PageState { get; set; }
    }
}
