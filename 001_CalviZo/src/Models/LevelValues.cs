namespace CalviZo.Models
{
	/// <summary>
	/// Level calibration results, one value per colour.
	/// </summary>
	public struct LevelValues
	{
		public double Blue;
		public double Green;
		public double Yellow;
		public double Red;
		public double InfraRed;

		/// <summary>
		/// Each call returns fresh all-zero values, so a colour that never reports keeps zero.
		/// </summary>
		public static LevelValues Defaults
		{
			get { return new LevelValues(); }
		}
	}
}
