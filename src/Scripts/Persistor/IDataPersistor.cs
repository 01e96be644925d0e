public interface IDataPersistor
{
	bool Load();
	bool Save();
	void Delete();
}
