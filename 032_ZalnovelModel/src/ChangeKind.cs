/*
 * Names three kinds of change: an improvement, a fixed bug or a refactoring.
 */
namespace Zalnovel.Model
{
	public enum ChangeKind
	{
		Improvement,
		FixedBug,
		Refactoring,
	}
}
