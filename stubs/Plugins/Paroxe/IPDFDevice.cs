// Stands in for the Paroxe PDF Renderer asset (IPDFDevice): the viewer that owns the action handlers.
namespace Paroxe.PdfRenderer
{
    public interface IPDFDevice
    {
        IPDFDeviceActionHandler BookmarksActionHandler { get; }
        IPDFDeviceActionHandler LinksActionHandler { get; }
    }
}
