using System.Collections;
using System.Xml.Serialization;

namespace AFFilter
{
	/// <summary>
	/// One folder with its scope and its ordered rules. EditForm shares these instances with its
	/// caller, so this is a class.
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

		/// <summary>
		/// The folder list's tooltip shows this.
		/// </summary>
		public override string ToString()
		{
			return folder;
		}
	}
}
