/*
 * Loops while the inspector flag DoLoop is set; clearing it makes the next exit stop the loop.
 */
namespace BELTENIX.Driving
{
	public class SimpleLoopingSection : LoopingSection
	{
		public bool DoLoop = true;

		protected override bool ShouldLoop()
		{
			return DoLoop;
		}
	}
}
