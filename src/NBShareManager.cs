/// <summary>
/// One shared instance; TDGame keeps it as shareManager.
/// </summary>
public class NBShareManager
{
	public static NBShareManager instance = new NBShareManager();
}
