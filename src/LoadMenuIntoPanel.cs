/// <summary>
/// The panel the menu opens on when it loads; None leaves the main menu.
/// </summary>
public enum LoadMenuIntoPanel
{
    None,
    LevelSelect,
    PurchaseScreen
}
