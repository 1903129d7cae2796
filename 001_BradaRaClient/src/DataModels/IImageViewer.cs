namespace BradaRa.Client.DataModels;

/// <summary>
/// Image affichable par la visionneuse (<see cref="ImageViewerDataModel"/>).
/// </summary>
public interface IImageViewer : IDisposable
{
    Uri Image { get; }

    bool IsDelete { get; }

    bool IsPrintable { get; }

    Task<bool> Delete();

    void Print();
}
