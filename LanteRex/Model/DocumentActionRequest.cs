/*
 * Describes one document operation: the file, its source intray and dimension, and whether it is
 * moved or sent.
 */
using LanteRex.Core.Models;

namespace LanteRex.Model
{
  public enum DocumentActionType
  {
    MoveDocumentBetweenIntrays,
    SendLocalDocumentToIntray
  }

  public class DocumentActionRequest
  {
    public FileItem Document { get; set; }
    public IntrayProfile SourceIntray { get; set; }
    public string SourceDimension { get; set; }
    public DocumentActionType Intent { get; set; }
  }
}
