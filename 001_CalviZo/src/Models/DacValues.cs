namespace CalviZo.Models
{
	/// <summary>
	/// One integer per colour: the DAC settings, or the probe and reference values of a normal
	/// operation.
	/// </summary>
	public struct DacValues
	{
		public int Blue;
		public int Green;
		public int Yellow;
		public int Red;
		public int InfraRed;
	}
}
