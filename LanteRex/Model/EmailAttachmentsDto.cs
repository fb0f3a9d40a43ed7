/*
 * Carries a list of files together with a source page string.
 */
using System.Collections.Generic;
using LanteRex.Core.Models;

namespace LanteRex.Model
{
  public class EmailAttachmentsDto
  {
    public IList<FileItem> Files { get; set; }
    public string SourcePage { get; set; }
  }
}
