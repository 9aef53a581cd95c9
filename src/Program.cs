using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace AFFilter
{
	/// <summary>
	/// The start: reads the saved folder definitions and edits them in EditForm, which saves them
	/// through SaveSetting when it closes with OK.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// The one settings file, in the user's application-data folder.
		/// </summary>
		private static string SettingFile
		{
			get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "AFFilter"), "AFFilter.xml"); }
		}

		private static XmlSerializer CreateSerializer()
		{
			return new XmlSerializer(typeof(ArrayList), new Type[] { typeof(FilterDefine) });
		}

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new EditForm(LoadSetting()));
		}

		/// <summary>
		/// No settings file yet means an empty list.
		/// </summary>
		public static ArrayList LoadSetting()
		{
			if (!File.Exists(SettingFile))
				return new ArrayList();
			using (FileStream fs = new FileStream(SettingFile, FileMode.Open, FileAccess.Read))
			{
				return (ArrayList)CreateSerializer().Deserialize(fs);
			}
		}

		/// <summary>
		/// Exceptions are let through, because EditForm reports them with Abort/Retry/Ignore.
		/// </summary>
		public static void SaveSetting(ArrayList defines)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(SettingFile));
			using (FileStream fs = new FileStream(SettingFile, FileMode.Create, FileAccess.Write))
			{
				CreateSerializer().Serialize(fs, defines);
			}
		}
	}
}
