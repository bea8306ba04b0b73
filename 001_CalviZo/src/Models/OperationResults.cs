namespace CalviZo.Models
{
	/// <summary>
	/// One measurement as the RS485 port reports it, over Modbus RTU or the proprietary protocol.
	/// </summary>
	public class OperationResults
	{
		public float Bc;
		public float Gc;
		public float Yc;
		public float Rc;
		public float IRc;
		public float X;
		public float Y;
		public float Z;
		public float HazeT;
		public float ASTM;
		public float Saybolt;
	}
}
