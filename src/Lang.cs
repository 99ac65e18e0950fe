using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The game's texts, read from an XML file that holds one element per language ("English",
/// "Spanish"), each with a &lt;string name="..."&gt; entry for every name the scripts ask for.
/// </summary>
public class Lang {
	
	private Dictionary<string, string> Strings = new Dictionary<string, string>();
	
	/// <summary>
	/// Reads the XML at path and keeps the strings of the given language. With isText, path holds the
	/// XML itself; every caller passes false, with a file path.
	/// </summary>
	public Lang (string path, string language, bool isText) {
		XmlDocument xml = new XmlDocument();
		if (isText) {
			xml.LoadXml(path);
		} else {
			xml.Load(path);
		}
		foreach (XmlElement entry in xml.DocumentElement[language].GetElementsByTagName("string")) {
			Strings[entry.GetAttribute("name")] = entry.InnerText;
		}
	}
	
	public string getString (string name) {
		return Strings[name];
	}
}
