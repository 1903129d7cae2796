namespace BradaRa.Client.Models.ReferentialManager;

/// <summary>
/// Racine du répertoire système d'une cible : ses poses (Light) ou ses résultats (Result).
/// </summary>
public enum TargetDirectories
{
    Light,
    Result,
}
