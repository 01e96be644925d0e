public interface IDataPersistor
{
}
