using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void TestShaderOpensTheMainMenu()
		{
			var host = TestHost.Start();
			Assert.Equal("Menu", SceneManager.GetActiveScene().name);
			string screen = host.Screen();
			Assert.Contains("\"Play\"", screen);
			Assert.Contains("\"Quit\"", screen);
		}
	}
}
