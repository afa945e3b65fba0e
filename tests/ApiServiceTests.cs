/*
 * Checks how the API service turns the server's banner.json into server info. Each test starts a
 * TestEnv, which serves a copy of the sample data from its Root folder. A test may overwrite
 * banner.json there, then builds the program's services and calls GetServerInfoAsync once. The
 * file is written before that call, so the service reads the new body.
 */
using Microsoft.Extensions.DependencyInjection;
using Zalsarix.Launcher.Services.Api;

namespace Zalsarix.Launcher.Tests;

public class ApiServiceTests
{
    [Fact]
    public async Task Server_status_and_news_come_from_the_banner_page()
    {
        using var env = new TestEnv();
        using var services = TestEnv.Services();
        // Passing default gives a cancellation token that is never cancelled.
        var info = await services.GetRequiredService<IApiService>().GetServerInfoAsync(default);

        Assert.Equal("Zalsarix Stand-in", info.ServerName);
        Assert.True(info.IsOnline);
        Assert.Equal(42, info.OnlinePlayers);
        // An Instagram link in the Facebook field is moved.
        Assert.Null(info.Facebook);
        Assert.Equal("https://instagram.com/zalsarix", info.Instagram);
        // A relative background is made absolute.
        Assert.Equal(env.Server.BaseUrl + "/Updates/banner/background.png", info.BackgroundImageUrl);
        Assert.Equal(4, info.News.Count);
        Assert.Equal("UPDATE", info.News[0].Tag);
        Assert.Equal("New map: Lakeside, for levels 10-20.", info.News[0].Description);
    }

    [Fact]
    public async Task Alternative_keys_are_read()
    {
        using var env = new TestEnv();
        File.WriteAllText(Path.Combine(env.Root, "banner.json"),
            "{\"nome_servidor\":\"Servidor\",\"server_status\":\"on\",\"jogadores_online\":\"7\"," +
            "\"noticias\":[{\"titulo\":\"Oi\",\"categoria\":\"evento\",\"imagem\":\"img/a.png\",\"link\":\"https://n.test/1\"}]}");
        using var services = TestEnv.Services();
        var info = await services.GetRequiredService<IApiService>().GetServerInfoAsync(default);

        Assert.Equal("Servidor", info.ServerName);
        Assert.True(info.IsOnline);
        // The player count arrives as the JSON string "7" and is still parsed to the number 7.
        Assert.Equal(7, info.OnlinePlayers);
        var news = Assert.Single(info.News);
        // The category "evento" comes back upper-cased as the tag, while the title and link pass
        // through unchanged.
        Assert.Equal(("Oi", "EVENTO", "https://n.test/1"), (news.Title, news.Tag, news.Url));
        // The relative image path is resolved against the server's base URL, just as the
        // background is.
        Assert.Equal(env.Server.BaseUrl + "/img/a.png", news.ImageUrl);
    }

    [Fact]
    public async Task A_non_json_body_keeps_the_defaults()
    {
        using var env = new TestEnv();
        // A body shaped like an HTML error page does not make the call throw; the result falls
        // back to its defaults.
        File.WriteAllText(Path.Combine(env.Root, "banner.json"), "<html>500 Internal Server Error</html>");
        using var services = TestEnv.Services();
        var info = await services.GetRequiredService<IApiService>().GetServerInfoAsync(default);

        Assert.Equal("Zalsarix", info.ServerName);
        Assert.False(info.IsOnline);
        Assert.Empty(info.News);
    }
}
