namespace CalviZo
{
	/// <summary>
	/// The board's Modbus registers, as ModbusConstants counts addresses (40001 is holding
	/// register 0).
	/// </summary>
	public static class ModbusMap
	{
		public static readonly int MB_REG_FIRMWARE_REV = 40001;
		/// <summary>
		/// First of eleven floats, two registers each, high word first: Bc, Gc, Yc, Rc, IRc, X, Y,
		/// Z, HazeT, ASTM, Saybolt.
		/// </summary>
		public static readonly int MB_REG_BC_HI = 40011;
	}
}
