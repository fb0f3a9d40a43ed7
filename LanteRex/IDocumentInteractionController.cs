/*
 * Contract for opening a file by its path, with a toolbar item passed along.
 */
using Xamarin.Forms;

namespace LanteRex
{
  public interface IDocumentInteractionController
  {
    void OpenFile(string filePath, ToolbarItem item);
  }
}
