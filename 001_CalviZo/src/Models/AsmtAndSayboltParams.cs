namespace CalviZo.Models
{
	/// <summary>
	/// ASTM and Saybolt multipliers and offsets, as the console's ASMTMUL, ASMTOFF, SBMUL and
	/// SBOFF hold them.
	/// </summary>
	public struct AsmtAndSayboltParams
	{
		public float AsmtMultiplier;
		public float AsmtOffset;
		public float SayboltMultiplier;
		public float SayboltOffset;
	}
}
