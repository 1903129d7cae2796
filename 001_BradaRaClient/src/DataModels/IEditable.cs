namespace BradaRa.Client.DataModels;

/// <summary>
/// Donnée modifiable par copie : Edit crée la copie Modify, Apply l'enregistre, Discard l'abandonne.
/// </summary>
public interface IEditable
{
    void Apply();

    void Discard();

    void Edit();
}
