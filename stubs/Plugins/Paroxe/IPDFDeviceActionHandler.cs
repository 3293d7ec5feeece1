// Stands in for the Paroxe PDF Renderer asset (IPDFDeviceActionHandler): what a viewer does with actions.
namespace Paroxe.PdfRenderer
{
    public interface IPDFDeviceActionHandler
    {
        void HandleGotoAction(IPDFDevice device, int pageIndex);
        string HandleRemoteGotoActionPathResolving(IPDFDevice device, string filePath);
        string HandleRemoteGotoActionPasswordResolving(IPDFDevice device, string resolvedFilePath);
        void HandleRemoteGotoActionResolved(IPDFDevice device, PDFDocument document, int pageIndex);
        void HandleRemoteGotoActionUnresolved(IPDFDevice device, string resolvedFilePath);
        void HandleUriAction(IPDFDevice device, string uri);
        void HandleLaunchAction(IPDFDevice device, string filePath);
    }
}
