namespace BradaRa.Client.DataModels.Imports;

/// <summary>
/// Noeud de l'arbre d'import (source, catégorie, cible, mosaïque, pose, fichier).
/// </summary>
public interface IImport : IDisposable
{
    int TotalFiles { get; }

    bool ExistFile(string filename);

    int GetTotalFiles();

    void Refresh();
}
