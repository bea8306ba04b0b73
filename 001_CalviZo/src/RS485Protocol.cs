using System.Text;

namespace CalviZo
{
	/// <summary>
	/// Commands of the proprietary ASCII protocol and the fixed lengths of their replies: "CODE=",
	/// values of five characters separated by ':', then ';'.
	/// </summary>
	public static class RS485Protocol
	{
		public static readonly byte[] RS485_CMD_MEASURE_LONG = Encoding.ASCII.GetBytes("DT\r");
		public static readonly byte[] RS485_CMD_STD1 = Encoding.ASCII.GetBytes("E1\r");
		public static readonly byte[] RS485_CMD_STD2 = Encoding.ASCII.GetBytes("E2\r");
		public static readonly byte[] RS485_CMD_STD_LONG = Encoding.ASCII.GetBytes("EL\r");
		public static readonly byte[] RS485_CMD_FULL = Encoding.ASCII.GetBytes("EF\r");

		public static readonly int CMD_MEASURELONG_RESP_LENGTH = 9;
		public static readonly int CMD_STD1_RESP_LENGTH = 9;
		public static readonly int CMD_STD2_RESP_LENGTH = 9;
		public static readonly int CMD_STDLONG_RESP_LENGTH = 39;
		public static readonly int CMD_FULL_RESP_LENGTH = 69;
	}
}
