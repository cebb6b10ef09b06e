using System.Collections.Generic;

/// <summary>
/// The page that TDPageType.BetaPage opens; it has nothing to show.
/// </summary>
public class NBBetaPage : TDPage
{
	public NBBetaPage(Dictionary<string, object> args) : base(args)
	{
	}
}
