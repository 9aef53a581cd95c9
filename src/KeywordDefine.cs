using System;
using System.Collections;
using System.Xml.Serialization;

namespace AFFilter
{
	/// <summary>
	/// One rule of a folder. Rules go on the clipboard, so they are serializable, and through
	/// XmlSerializer, so they are public with parameterless constructors.
	/// </summary>
	[Serializable]
	public abstract class KeywordDefine
	{
		public FilterAction Action { get; set; }
	}

	/// <summary>
	/// Matches its keyword, as a wildcard or a regular expression, against a part of the path.
	/// </summary>
	[Serializable]
	public class PathFilter : KeywordDefine
	{
		public FileTarget FileTarget { get; set; }
		public SymbolAs SymbolAs { get; set; }
		public string Keyword { get; set; }

		public override string ToString()
		{
			return Keyword;
		}
	}

	/// <summary>
	/// Matches the file's creation or last write date.
	/// </summary>
	[Serializable]
	public class DateFilter : KeywordDefine
	{
		public DateTarget DateTarget { get; set; }
		public DateTime Date { get; set; }

		public override string ToString()
		{
			return Date.ToShortDateString();
		}
	}

	/// <summary>
	/// Matches the file's size, counted in SizeUnit.
	/// </summary>
	[Serializable]
	public class SizeFilter : KeywordDefine
	{
		public long Size { get; set; }
		public SizeUnit SizeUnit { get; set; }

		public override string ToString()
		{
			return Size + " " + SizeUnit;
		}
	}

	/// <summary>
	/// The root of a rule file for Import and Export.
	/// </summary>
	public class KeywordDefines
	{
		[XmlArrayItem(typeof(PathFilter)), XmlArrayItem(typeof(DateFilter)), XmlArrayItem(typeof(SizeFilter))]
		public ArrayList keydef;
	}
}
