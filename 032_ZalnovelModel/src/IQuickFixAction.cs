/*
 * A named fix with an icon, bound to one meta text line, that runs against a document controller.
 */
namespace Zalnovel.Model
{
	public interface IQuickFixAction : IEntity
	{
		string Icon { get; }

		void Run(ITextDocumentController controller);
		MetaTextLine Line { get; set; }
	}
}
