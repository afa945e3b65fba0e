namespace Zalsarix.Launcher.ViewModels;

/// <summary>Qual "tela" da área principal está visível.</summary>
public enum LauncherView
{
    /// <summary>Página inicial.</summary>
    Home,

    /// <summary>Página de notícias.</summary>
    News,
}
