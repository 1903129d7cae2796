namespace BradaRa.Client.DataModels.FileManager;

/// <summary>
/// Répertoire de l'arbre du gestionnaire de fichiers ; Parent remonte jusqu'à la racine (source).
/// </summary>
public interface IFileManagerDirectory : IDisposable
{
    IFileManagerDirectory Parent { get; }

    List<FileManagerFileDataModel> GetFiles();
}
