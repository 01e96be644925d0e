/// <summary>
/// The kind of a meta-map node: an ordinary level, or a boss battle (no stars, boss effects and music).
/// </summary>
public enum MetaMapNodeType
{
	Level,
	BossBattle
}
