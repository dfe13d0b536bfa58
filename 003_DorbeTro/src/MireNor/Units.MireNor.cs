namespace MireNor.Units
{
	/// <summary>The MireNor unit; it has no unit-level state, and TMireNor runs its class constructor first.</summary>
	public class MireNor
	{
	}
}
