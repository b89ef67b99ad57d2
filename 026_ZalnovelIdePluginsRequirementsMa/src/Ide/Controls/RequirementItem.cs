/*
 * Plain data row for one requirement shown in the list: full prefixed Id, name, joined detail text
 * and author.
 */
namespace Ide.Controls
{
	public class RequirementItem
	{
		public RequirementItem()
		{}

		public RequirementItem(string id, string name, string details, string author)
		{
			Id = id;
			Name = name;
			Details = details;
			Author = author;
		}

		public string Id { get; set; }
		public string Name { get; set; }
		public string Details { get; set; }
		public string Author { get; set; }
	}
}
