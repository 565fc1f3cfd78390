/*
 * Defines LevelBarOrder with explicit values 0 and 1 for its two directions.
 */
using Xamarin.Forms;
using WelmeBex.Utils;

namespace WelmeBex.Views.Customs
{
	public enum LevelBarOrder
	{
		LeftToRight=0,
		RightToLeft=1
	}
}
