namespace BradaRa.Client.DataModels.WorkExport;

/// <summary>
/// Noeud de l'arbre d'export de travail (catégorie, cible, mosaïque, filtre, pose).
/// </summary>
public interface IWorkExport : IDisposable
{
    int TotalFiles { get; }

    int TotalSelected { get; }

    int GetTotalFiles();

    int GetTotalSelected();

    void Refresh();

    void Selection(SelectionModes mode);
}
