/*
 * Holds the launcher's UI text in Portuguese and English as two static key-to-string tables and
 * picks one by a single shared language setting. The one Loc instance reads the saved choice from
 * the language file when it is built. The static T lookup and the XAML indexer both resolve keys
 * through that instance. SetLanguage stores the new choice, writes it back to the file, then
 * raises change events so bound text and LanguageChanged listeners refresh. File errors on both
 * read and write are swallowed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace Zalsarix.Launcher.Core;

/// <summary>
/// The file stores these as "pt" and "en". When loading, any text other than "en" is treated as Pt.
/// </summary>
public enum AppLanguage { Pt, En }

/// <summary>
/// Centralized string resource dictionary for all supported languages.
/// Persists the user's choice to the language file (PT is the default).
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// Static initializers run in textual order, so this instance is built before the Pt and En
    /// tables exist. That only works because the constructor reads the language file and never
    /// touches the tables.
    /// </summary>
    public static Loc Instance { get; } = new();

    // ------------------------------------------------------------------ //
    //  Portuguese strings (master)
    // ------------------------------------------------------------------ //
    static readonly Dictionary<string, string> Pt = new()
    {
        // Title bar
        ["Settings"]         = "Configurações",
        ["Minimize"]         = "Minimizar",
        ["Close"]            = "Fechar",
        ["Website"]          = "Site",
        ["LangPt"]           = "Português",
        ["LangEn"]           = "English",

        // Navigation sidebar
        ["NavHome"]          = "INÍCIO",
        ["NavNews"]          = "NOTÍCIAS",
        ["NavCommunity"]     = "COMUNIDADE",
        ["NavSupport"]       = "SUPORTE",

        // Server status panel
        ["ServerStatus"]     = "STATUS DO SERVIDOR",
        ["OnlinePlayers"]    = "Jogadores Online",
        ["LastUpdate"]       = "Última atualização",

        // Hero / news
        ["Tagline"]          = "DESPERTE O PODER  •  REESCREVA SEU DESTINO",
        ["LatestNews"]       = "ÚLTIMAS NOTÍCIAS",
        ["SeeAll"]           = "VER TODAS",
        ["NewsTitle"]        = "NOTÍCIAS",
        ["NewsSubtitle"]     = "Todas as novidades do servidor",

        // Cancel
        ["Cancel"]           = "CANCELAR",

        // Settings panel
        ["SettingsTitle"]    = "CONFIGURAÇÕES",
        ["Server"]           = "Servidor",
        ["Executable"]       = "Executável",
        ["VerifyFiles"]      = "Verificar arquivos",
        ["Reinstall"]        = "Reinstalar",
        ["OpenGameFolder"]   = "Abrir pasta do jogo",
        ["OpenLogs"]         = "Abrir logs",
        ["ConfigureTxt"]     = "(configure launcher.txt)",

        // News card placeholder
        ["Loading"]          = "Carregando…",

        // Dialogs
        ["DialogCancel"]     = "Cancelar",
        ["DialogReinstall"]  = "Reinstalar",
        ["ReinstallTitle"]   = "Reinstalar cliente",
        ["ReinstallMessage"] = "Isto vai apagar toda a pasta do jogo e baixar o cliente novamente, do zero. Deseja continuar?",

        // Play button labels
        ["BtnChecking"]      = "VERIFICANDO…",
        ["BtnUnavailable"]   = "INDISPONÍVEL",
        ["BtnInstall"]       = "INSTALAR JOGO",
        ["BtnUpdating"]      = "ATUALIZANDO…",
        ["BtnInstalling"]    = "INSTALANDO…",
        ["BtnReinstalling"]  = "REINSTALANDO…",
        ["BtnPlay"]          = "JOGAR",
        ["BtnRetry"]         = "TENTAR NOVAMENTE",

        // Status messages
        ["StStarting"]          = "Iniciando…",
        ["StUpdatingLauncher"]  = "Atualizando o launcher…",
        ["StConfigure"]         = "Configure o arquivo launcher.txt com a URL do servidor.",
        ["StCheckingUpdates"]   = "Verificando atualizações…",
        ["StCheckingFiles"]     = "Verificando arquivos…",
        ["StClientNotFound"]    = "Cliente não encontrado.",
        ["StFilesToUpdate"]     = "{0} arquivo(s) para atualizar.",
        ["StOffline"]           = "Offline — não foi possível verificar atualizações.",
        ["StDownloadingUpdate"] = "Baixando atualização…",
        ["StReadySkippedOne"]   = "Pronto para jogar. 1 arquivo estava em uso e não foi atualizado — feche o jogo para atualizá-lo.",
        ["StReadySkippedMany"]  = "Pronto para jogar. {0} arquivos estavam em uso e não foram atualizados — feche o jogo para atualizá-los.",
        ["StGettingInstallInfo"]= "Obtendo informações de instalação…",
        ["StInstallUnavailable"]= "Instalação indisponível (install.php não retornou um link válido).",
        ["StInstallingClient"]  = "Instalando cliente v{0} ({1})…",
        ["StRemovingInstall"]   = "Removendo instalação anterior…",
        ["StCancelled"]         = "Operação cancelada.",
        ["StUnexpectedError"]   = "Erro inesperado: {0}",
        ["StReady"]             = "Pronto para jogar.",
        ["StLaunching"]         = "Iniciando o jogo…",

        // Error messages (Update/Install services)
        ["ErrDeleteGameDir"]    = "Não foi possível apagar a pasta do jogo — algum arquivo pode estar em uso. Feche o jogo e tente novamente.",
        ["ErrUpdateList"]       = "Não foi possível obter a lista de atualização (Update.txt).",
        ["ErrCorrupted"]        = "Arquivo corrompido após o download: {0}",
        ["ErrGameExeNotFound"]  = "Executável do jogo não encontrado: {0}",
        ["ErrDownloadFailed"]   = "Download falhou (HTTP {0}) — {1}",
        ["ErrInvalidInstallLink"]="Link de download do cliente inválido (install.php).",
        ["ErrCurrentExe"]       = "Não foi possível localizar o executável atual.",
        ["ErrFileInUse"]        = "'{0}' está em uso ou protegido e não pôde ser atualizado agora.",
        ["ErrUnexpectedTitle"]  = "Ocorreu um erro inesperado:",
    };

    // ------------------------------------------------------------------ //
    //  English strings
    // ------------------------------------------------------------------ //
    static readonly Dictionary<string, string> En = new()
    {
        // Title bar
        ["Settings"]         = "Settings",
        ["Minimize"]         = "Minimize",
        ["Close"]            = "Close",
        ["Website"]          = "Website",
        ["LangPt"]           = "Português",
        ["LangEn"]           = "English",

        // Navigation sidebar
        ["NavHome"]          = "HOME",
        ["NavNews"]          = "NEWS",
        ["NavCommunity"]     = "COMMUNITY",
        ["NavSupport"]       = "SUPPORT",

        // Server status panel
        ["ServerStatus"]     = "SERVER STATUS",
        ["OnlinePlayers"]    = "Players Online",
        ["LastUpdate"]       = "Last update",

        // Hero / news
        ["Tagline"]          = "AWAKEN THE POWER  •  REWRITE YOUR DESTINY",
        ["LatestNews"]       = "LATEST NEWS",
        ["SeeAll"]           = "SEE ALL",
        ["NewsTitle"]        = "NEWS",
        ["NewsSubtitle"]     = "All the latest from the server",

        // Cancel
        ["Cancel"]           = "CANCEL",

        // Settings panel
        ["SettingsTitle"]    = "SETTINGS",
        ["Server"]           = "Server",
        ["Executable"]       = "Executable",
        ["VerifyFiles"]      = "Verify files",
        ["Reinstall"]        = "Reinstall",
        ["OpenGameFolder"]   = "Open game folder",
        ["OpenLogs"]         = "Open logs",
        ["ConfigureTxt"]     = "(configure launcher.txt)",

        // News card placeholder
        ["Loading"]          = "Loading…",

        // Dialogs
        ["DialogCancel"]     = "Cancel",
        ["DialogReinstall"]  = "Reinstall",
        ["ReinstallTitle"]   = "Reinstall client",
        ["ReinstallMessage"] = "This will delete the entire game folder and download the client again from scratch. Do you want to continue?",

        // Play button labels
        ["BtnChecking"]      = "CHECKING…",
        ["BtnUnavailable"]   = "UNAVAILABLE",
        ["BtnInstall"]       = "INSTALL GAME",
        ["BtnUpdating"]      = "UPDATING…",
        ["BtnInstalling"]    = "INSTALLING…",
        ["BtnReinstalling"]  = "REINSTALLING…",
        ["BtnPlay"]          = "PLAY",
        ["BtnRetry"]         = "TRY AGAIN",

        // Status messages
        ["StStarting"]          = "Starting…",
        ["StUpdatingLauncher"]  = "Updating the launcher…",
        ["StConfigure"]         = "Set the server URL in the launcher.txt file.",
        ["StCheckingUpdates"]   = "Checking for updates…",
        ["StCheckingFiles"]     = "Checking files…",
        ["StClientNotFound"]    = "Client not found.",
        ["StFilesToUpdate"]     = "{0} file(s) to update.",
        ["StOffline"]           = "Offline — could not check for updates.",
        ["StDownloadingUpdate"] = "Downloading update…",
        ["StReadySkippedOne"]   = "Ready to play. 1 file was in use and was not updated — close the game to update it.",
        ["StReadySkippedMany"]  = "Ready to play. {0} files were in use and were not updated — close the game to update them.",
        ["StGettingInstallInfo"]= "Getting installation info…",
        ["StInstallUnavailable"]= "Installation unavailable (install.php did not return a valid link).",
        ["StInstallingClient"]  = "Installing client v{0} ({1})…",
        ["StRemovingInstall"]   = "Removing previous installation…",
        ["StCancelled"]         = "Operation cancelled.",
        ["StUnexpectedError"]   = "Unexpected error: {0}",
        ["StReady"]             = "Ready to play.",
        ["StLaunching"]         = "Starting the game…",

        // Error messages
        ["ErrDeleteGameDir"]    = "Could not delete the game folder — a file may be in use. Close the game and try again.",
        ["ErrUpdateList"]       = "Could not get the update list (Update.txt).",
        ["ErrCorrupted"]        = "File corrupted after download: {0}",
        ["ErrGameExeNotFound"]  = "Game executable not found: {0}",
        ["ErrDownloadFailed"]   = "Download failed (HTTP {0}) — {1}",
        ["ErrInvalidInstallLink"]="Invalid client download link (install.php).",
        ["ErrCurrentExe"]       = "Could not locate the current executable.",
        ["ErrFileInUse"]        = "'{0}' is in use or protected and could not be updated right now.",
        ["ErrUnexpectedTitle"]  = "An unexpected error occurred:",
    };

    /// <summary>
    /// Portuguese is the starting value. It stays in effect when the language file is missing,
    /// unreadable or holds anything but "en".
    /// </summary>
    AppLanguage _lang = AppLanguage.Pt;
    public AppLanguage Language => _lang;
    /// <summary>
    /// Bool views of the current language for XAML, such as checked language options. SetLanguage
    /// raises a separate PropertyChanged for each one.
    /// </summary>
    public bool IsPt => _lang == AppLanguage.Pt;
    public bool IsEn => _lang == AppLanguage.En;

    /// <summary>
    /// Raised only from SetLanguage. No other member changes state after construction.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Fires after all PropertyChanged notifications, so code that reads strings through T rather
    /// than bindings can rebuild them with the new language.
    /// </summary>
    public event System.Action? LanguageChanged;

    /// <summary>
    /// Private, so Instance is the only object. The saved language is applied here, before the
    /// first lookup through T or the indexer.
    /// </summary>
    private Loc()
    {
        // Load persisted language choice
        try
        {
            // Any IO or access error is caught below, so a bad or locked file leaves Portuguese in
            // effect instead of stopping construction.
            if (File.Exists(AppPaths.LanguageFile))
            {
                // Trim strips a trailing newline or spaces, so a file containing "en" followed by
                // a line break still matches.
                var v = File.ReadAllText(AppPaths.LanguageFile).Trim();
                // The match ignores case, so "EN" also selects English. Any other content,
                // including "pt", keeps the default.
                if (v.Equals("en", System.StringComparison.OrdinalIgnoreCase))
                    _lang = AppLanguage.En;
            }
        }
        catch { }
    }

    /// <summary>XAML indexer binding: {Binding Loc[Key]} auto-updates when language changes.</summary>
    public string this[string key] => T(key);

    /// <summary>Looks up a key in the current language, falling back to Portuguese and then to the key itself.</summary>
    public static string T(string key)
    {
        // Reads the singleton's language, so static callers and the bound indexer always resolve
        // against the same table.
        var dict = Instance._lang == AppLanguage.En ? En : Pt;
        if (dict.TryGetValue(key, out var v))
            return v;
        // Covers keys present in Pt but missing from En: with English selected, such a key shows
        // its Portuguese text.
        if (Pt.TryGetValue(key, out var fallback))
            return fallback;
        // Last resort: T("Foo") returns "Foo", so a missing entry shows up on screen instead of
        // throwing.
        return key;
    }

    /// <summary>
    /// Looks up the text through T first, including its fallbacks, then formats it with the
    /// invariant culture so a decimal argument such as 1.5 prints as "1.5" whatever the system
    /// culture. Example: T("StFilesToUpdate", 3) with English selected gives "3 file(s) to
    /// update.". A placeholder index beyond the supplied args throws FormatException.
    /// </summary>
    public static string T(string key, params object[] args)
        => string.Format(CultureInfo.InvariantCulture, T(key), args);

    public void SetLanguage(AppLanguage lang)
    {
        // Returns early when the language is unchanged, which skips the file write and every
        // notification, so choosing the current option again does nothing.
        if (lang == _lang) return;
        // Set before the file write and the events, so handlers and the indexer already see the
        // new language.
        _lang = lang;

        // A failed write is ignored. The switch still applies for this run, but the next start
        // loads the earlier saved choice, or Portuguese.
        try { File.WriteAllText(AppPaths.LanguageFile, lang == AppLanguage.En ? "en" : "pt"); }
        catch { }

        // "Item[]" is the name WPF uses for indexer changes, so every {Binding Loc[Key]} re-reads
        // its string at once without each key being listed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Language)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPt)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEn)));
        // Raised last, after the bindings have been told, for listeners that are not bindings.
        LanguageChanged?.Invoke();
    }
}
