// The game's first scene: TestShader with the canvas it shows when the graphics card is too old (its button quits); it opens "Menu".
namespace GameHostProgram
{
	static class StartScene
	{
		[Scene("Start")]
		static void Build(SceneBuilder s)
		{
			SceneObject canvas = s.Root("Canvas", "Canvas").Set("Canvas", "enabled", false);
			SceneObject test = s.Root("TestShader", "TestShader").Set("TestShader", "canvas", canvas);
			canvas.Child("Quit", "Image", "Button").Listen("Button", "onClick", test, "TestShader", "Quit");
		}
	}
}
