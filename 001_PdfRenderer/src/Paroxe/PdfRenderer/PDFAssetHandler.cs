/*
 * Sends actions attached to PDF bookmarks and links to a device's action handler, and defines a
 * ScriptableObject that stores a PDF's raw bytes and password. The bookmark and link entry points
 * prefer a direct destination and fall back to the attached action. ExecuteAction then routes that
 * action by its type to the matching handler callback. Remote go-to actions also open the target
 * file as a new PDFDocument before handing it over.
 */
using UnityEngine;
using Paroxe.PdfRenderer;
using System.IO;

namespace Paroxe.PdfRenderer
{
    public static class PDFActionHandlerHelper
    {
        /// <summary>
        /// A null action does nothing, and so does the Unsupported type or any type not listed in
        /// the switch.
        /// </summary>
        public static void ExecuteAction(IPDFDeviceActionHandler actionHandler, IPDFDevice device, PDFAction action)
        {
            if (action == null)
                return;

            switch (action.GetActionType())
            {
                case PDFAction.ActionType.Unsupported:
                    break;
                case PDFAction.ActionType.GoTo:
                    PDFDest pgoto = action.GetDest();
                    actionHandler.HandleGotoAction(device, pgoto.PageIndex);
                    break;
                case PDFAction.ActionType.RemoteGoTo:
                    // The handler first maps the action's path to a real file path and then
                    // supplies the password for that path. The document reaches
                    // HandleRemoteGotoActionResolved only if the file exists and opens as valid;
                    // otherwise HandleRemoteGotoActionUnresolved receives the resolved path.
                    string filePath = actionHandler.HandleRemoteGotoActionPathResolving(device, action.GetFilePath());
                    if (File.Exists(filePath))
                    {
                        string passwrod = actionHandler.HandleRemoteGotoActionPasswordResolving(device, filePath);
                        PDFDocument doc = new PDFDocument(filePath, passwrod);

                        if (doc.IsValid)
                        {
                            actionHandler.HandleRemoteGotoActionResolved(device, doc, action.GetDest().PageIndex);
                        }
                        else
                        {
                            actionHandler.HandleRemoteGotoActionUnresolved(device, filePath);
                        }
                    }
                    else
                    {
                        actionHandler.HandleRemoteGotoActionUnresolved(device, filePath);
                    }
                    break;
                case PDFAction.ActionType.Uri:
                    actionHandler.HandleUriAction(device, action.GetURIPath());
                    break;
                case PDFAction.ActionType.Launch:
                    actionHandler.HandleLaunchAction(device, action.GetFilePath());
                    break;
            }
        }

        /// <summary>
        /// Does nothing when the device has no bookmarks handler. A bookmark with a destination
        /// jumps straight to its page index, and one without a destination runs its action, if it
        /// has one, through the same handler.
        /// </summary>
        public static void ExecuteBookmarkAction(IPDFDevice device, PDFBookmark bookmark)
        {
            if (device.BookmarksActionHandler != null)
            {
                PDFDest dest = bookmark.GetDest();
                if (dest != null)
                {
                    device.BookmarksActionHandler.HandleGotoAction(device, dest.PageIndex);
                }
                else
                {
                    PDFAction action = bookmark.GetAction();
                    if (action != null)
                    {
                        ExecuteAction(device.BookmarksActionHandler, device, action);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same order as for bookmarks, but uses the device's links handler.
        /// </summary>
        public static void ExecuteLinkAction(IPDFDevice device, PDFLink link)
        {
            if (device.LinksActionHandler != null)
            {
                PDFDest dest = link.GetDest();
                if (dest != null)
                {
                    device.LinksActionHandler.HandleGotoAction(device, dest.PageIndex);
                }
                else
                {
                    PDFAction action = link.GetAction();
                    if (action != null)
                    {
                        ExecuteAction(device.LinksActionHandler, device, action);
                    }
                }
            }
        }
    }

    public class PDFAsset : ScriptableObject
    {
        [SerializeField]
        public byte[] m_FileContent = null;

        [SerializeField]
        public string m_Password = null;

        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        /// <summary>
        /// Stores the given array reference itself as the serialized content, with no copy or
        /// validation.
        /// </summary>
        public void Load(byte[] fileContent)
        {
            m_FileContent = fileContent;
        }
    }
}
