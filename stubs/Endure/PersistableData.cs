// Stand-in for EA Endure's PersistableData: data that Endure saves; it names the server bucket it is kept in.
namespace Endure
{
    public interface PersistableData
    {
        string getServerBucket();
    }
}
