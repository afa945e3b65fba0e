namespace Zalsarix.Launcher.Core;

/// <summary>Arquivo de download em uso (lock de AV/jogo).</summary>
public sealed class FileInUseException : Exception
{
    public string FileName { get; }
    public FileInUseException(string fileName, Exception? inner = null)
        : base(Loc.T("ErrFileInUse", fileName), inner) => FileName = fileName;
}

/// <summary>Erro de domínio do launcher com mensagem já localizável.</summary>
public sealed class LauncherException : Exception
{
    // Chave + args permitem localizar a mensagem no momento de exibir.
    public string? Key { get; }
    /// <summary>
    /// Never null, so LocalizedMessage can pass it without checking.
    /// </summary>
    public object[] Args { get; } = [];

    public LauncherException(string message, Exception? inner = null) : base(message, inner) { }

    private LauncherException(string key, object[] args, Exception? inner)
        : base(Core.Loc.T(key, args), inner) { Key = key; Args = args; }

    public static LauncherException Loc(string key, params object[] args) => new(key, args, null);

    /// <summary>Detalhe localizado, para exibir ao usuário.</summary>
    public string LocalizedMessage => Key is not null ? Core.Loc.T(Key, Args) : Message;
}
