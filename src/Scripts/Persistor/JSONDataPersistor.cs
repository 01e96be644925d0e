using System.IO;
using System.Text.Json;

/// <summary>The local save: PersistedData as JSON under Application.persistentDataPath.</summary>
public class JSONDataPersistor : IDataPersistor {
	public static int CurrentSchemaVersion = 5;

	public PersistedData data = new PersistedData();

	public static string PersistedDataFile {
		get { return UnityEngine.Application.persistentDataPath + "/persistedData.json"; }
	}

	private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

	public bool Load() {
		data = null;
		try {
			if (File.Exists(PersistedDataFile)) {
				data = JsonSerializer.Deserialize<PersistedData>(File.ReadAllText(PersistedDataFile), JsonOptions);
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

	// Written beside the save first, so a failed write never leaves half a save.
	public bool Save() {
		string file = PersistedDataFile;
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		string temporaryFile = file + ".tmp";
		File.WriteAllText(temporaryFile, JsonSerializer.Serialize(data, JsonOptions));
		File.Move(temporaryFile, file, true);
		return true;
	}

	public void Delete() {
		File.Delete(PersistedDataFile);
	}
}
