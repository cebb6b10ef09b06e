// Stand-in for the Game Center plugin's player type; the code only keeps lists of it.
public class GameCenterPlayer
{
}
