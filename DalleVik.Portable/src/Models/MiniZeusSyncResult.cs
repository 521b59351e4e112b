/*
 * Records whether a sync succeeded, how long its write and read took in milliseconds, and an
 * optional error message. All four properties stay settable after construction.
 */
namespace DalleVik.Portable.Models
{
	public class MiniZeusSyncResult
	{
		public MiniZeusSyncResult(bool wasSuccess, long writeTimeInMs, long readTimeInMs, string errorMessage = "")
		{
            WasSuccess = wasSuccess;
            WriteTimeInMs = writeTimeInMs;
            ReadTimeInMs = readTimeInMs;
            ErrorMessage = errorMessage;
		}

        public bool WasSuccess{ get; set; }
        public long WriteTimeInMs{ get; set; }
        public long ReadTimeInMs { get; set; }
        public string ErrorMessage { get; set; }
	}
}
