/*
 * Carries a result object of any type together with its BLEResponseStatus.
 */
namespace WelmeBex.Bluetooth
{
	public class BLEResult
	{
		public object Result { get; set; }
		public BLEResponseStatus Status { get; set; }
	}
}
