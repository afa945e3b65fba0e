/*
 * Contract for checking whether the game can start, then starting it.
 */
namespace Zalsarix.Launcher.Services.Game;

public interface IGameLauncher
{
    bool CanLaunch();
    void Launch();
}
