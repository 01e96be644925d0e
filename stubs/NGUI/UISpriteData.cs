// Stand-in for NGUI's UISpriteData: one sprite of an atlas, by name and size in pixels.
public class UISpriteData
{
    public string name;
    public int width = 100;
    public int height = 100;
}
