/// <summary>
/// Names the page kinds, with None as the zero default.
/// </summary>
public enum TDPageType {
    None,
    MainMenu,
    PartySelect,
    ResultPage,
    ShopPage,
    Game,
    EventLBPage,
    Options,
    Awards,
    ArenaPage,
    BetaPage
}
