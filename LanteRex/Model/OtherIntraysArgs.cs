/*
 * Builds the labels for an intray selection screen from a document action. The constructor picks
 * the title and button text from the intent and keeps the request.
 */
using LanteRex.ViewModels;

namespace LanteRex.Model
{
  public class OtherIntraysArgs
  {
    public OtherIntraysArgs(DocumentActionType intent, DocumentActionRequest documentRequest)
    {
      Intent = intent;
      // An intent outside the two cases leaves Title and ActionButtonText null. The intent
      // argument is stored separately from documentRequest.Intent, so the two are not checked
      // against each other.
      switch (intent)
      {
        case DocumentActionType.MoveDocumentBetweenIntrays:
          {
            Title = "Move To";
            ActionButtonText = "Move";
            break;
          }
        case DocumentActionType.SendLocalDocumentToIntray:
          {
            Title = "Intray";
            ActionButtonText = "Done";
            break;
          }
      }

      OpenDocumentRequest = documentRequest;
    }

    public string Title { get; set; }
    public string ActionButtonText { get; set; }

    public DocumentActionType Intent { get; set; }
    public DocumentActionRequest OpenDocumentRequest { get; set; }
  }
}
