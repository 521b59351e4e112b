namespace DalleVik.Portable.PageModels
{
	/// <summary>
	/// A GEM model's energy use band (Wh per distance): MinEfficiency gives the best-case range, MaxEfficiency the worst.
	/// </summary>
	public class EfficiencyStats
	{
		public EfficiencyStats(float maxEfficiency, float typicalEfficiency, float minEfficiency)
		{
			MaxEfficiency = maxEfficiency;
			MinEfficiency = minEfficiency;
		}

		public float MaxEfficiency { get; }

		public float MinEfficiency { get; }
	}
}
