namespace CalviZo.Models
{
	/// <summary>
	/// Indexes of the DacValues array that ExecuteNormalOperation returns.
	/// </summary>
	public static class NormalOperationResults
	{
		/// <summary>
		/// Count must stay one above the highest index.
		/// </summary>
		public static readonly int Count = 2;
		public static readonly int ProbeValues = 0;
		public static readonly int ReferenceValues = 1;
	}
}
