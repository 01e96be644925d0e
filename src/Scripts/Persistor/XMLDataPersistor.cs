/*
 * Reads a save from persistedData.xml in the app's persistent data folder with XmlSerializer;
 * saving in this format is refused, and Delete removes the file.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class XMLDataPersistor : IDataPersistor {
	public static int CurrentSchemaVersion = 2;
	
	public PersistedData data = new PersistedData();
	
	
	static string PersistedDataFile = UnityEngine.Application.persistentDataPath + "/persistedData.xml";

	public bool Load() {
		// Cleared first so a missing file, a failed read or a wrong root type all leave data null
		// and return false.
		data = null;
		try {
			if(File.Exists(PersistedDataFile)) {
				XmlSerializer deserializer = new XmlSerializer(typeof(PersistedData));
				XmlReaderSettings settings = new XmlReaderSettings();
				// With no resolver, external references in the XML are not fetched.
				settings.XmlResolver = null;
				using(FileStream fs = new FileStream(PersistedDataFile, FileMode.Open))
				using(XmlReader reader = XmlReader.Create(fs, settings)) {
					data = deserializer.Deserialize(reader) as PersistedData;
				}
				PDebug.Log("Loaded data from " + PersistedDataFile);
				
				if (data != null) {
					return true;
				}
			}
		}
		catch {
			data = null;
			PDebug.LogError("Failed to load data from " + PersistedDataFile);
		}
		
		return false;
	}
	
	public bool Save() {
		throw new System.Exception("This format for save data is not supported anymore. Please use PersistedDataJson instead");
	}
	
	public void Delete() {
		File.Delete(PersistedDataFile);
	}
}
