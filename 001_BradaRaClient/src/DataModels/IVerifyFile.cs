namespace BradaRa.Client.DataModels;

/// <summary>
/// Fichier passé en revue par la vérification (VerifyViewModel) : il peut être ignoré.
/// </summary>
public interface IVerifyFile : IDisposable
{
    string File { get; }

    bool Ignore { get; }

    void Apply();

    void Edit();
}
