public class PersistedLifeData
{
	public string playerID = string.Empty;
	public int lifeCount = 0;
}
