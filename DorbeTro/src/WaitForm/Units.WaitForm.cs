namespace WaitForm.Units
{
	/// <summary>The WaitForm unit; it has no unit-level state, and TWaitForm runs its class constructor first.</summary>
	public class WaitForm
	{
	}
}
