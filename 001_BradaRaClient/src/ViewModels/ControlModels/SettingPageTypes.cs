namespace BradaRa.Client.ViewModels.ControlModels;

/// <summary>
/// Liste paginée dont <see cref="SettingPagesControlModel"/> règle la taille de page.
/// </summary>
public enum SettingPageTypes
{
    Night,
    Gallery,
    Collection,
}
