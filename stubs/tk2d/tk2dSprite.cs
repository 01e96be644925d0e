// Stand-in for 2D Toolkit's tk2dSprite: a plain sprite (everything it has comes from tk2dBaseSprite).
public class tk2dSprite : tk2dBaseSprite
{
}
