using System.Collections;
using System.Xml.Serialization;

namespace AFFilter
{
	/// <summary>
	/// One folder with its scope and its ordered rules. EditForm edits copies of them, which share
	/// the rules, because a rule is replaced and never changed.
	/// </summary>
	public class FilterDefine
	{
		public string folder;
		public FolderCheck status;
		[XmlArrayItem(typeof(PathFilter)), XmlArrayItem(typeof(DateFilter)), XmlArrayItem(typeof(SizeFilter))]
		public ArrayList keyworddefines = new ArrayList();

		public FilterDefine()
		{
		}

		public FilterDefine(string folder)
		{
			this.folder = folder;
		}

		public FilterDefine(FilterDefine define)
		{
			folder = define.folder;
			status = define.status;
			keyworddefines = new ArrayList(define.keyworddefines);
		}

		/// <summary>
		/// The folder list's tooltip shows this.
		/// </summary>
		public override string ToString()
		{
			return folder;
		}
	}
}
