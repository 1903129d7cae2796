// Espaces de noms importés par des fichiers actuels sans qu'aucun de leurs types n'y soit utilisé.
namespace BradaRa.Client.DataModels.Utilities { }
namespace BradaRa.Client.Properties { }
namespace BradaRa.Client.ViewModels.DataModels.Core { }
namespace BradaRa.Common.Resources { }
