using System;
using CalviZo.Models;
using Xunit;

namespace CalviZo.Tests
{
	public class ChaDeviceTests : IClassFixture<Board>
	{
		readonly Board _Board;

		public ChaDeviceTests(Board board)
		{
			_Board = board;
		}

		[Fact]
		public void ConsoleConnectsOnReadyLine()
		{
			ChaDevice dev = new ChaDevice();
			dev.ConnectConsole(_Board.ConsolePort);
			Assert.True(dev.IsConsoleReady);
			Assert.Equal(1, dev.ExecuteGetIntCommand("SETRTU"));
			dev.DisconnectConsole();
		}
	}
}
