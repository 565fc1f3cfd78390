/*
 * Defines ColorBlade, whose members carry explicit values 0 to 2, and MenuTag.
 */
using SQLite;

namespace WelmeBex.Models
{
	public enum ColorBlade
    {
		UnUsed = 0,
		NotLimit = 1,
		Limited = 2
    }

	public enum MenuTag
	{
		None,
		RibbonType,
		FibberNumber,
		ContinueOptimization,
        SaveRecipe
	}
}
