using System;
using System.Collections.Generic;
using LanteRex.Core.Models;

namespace LanteRex.ViewModels
{
    /// <summary>
    /// Opens the indexes modal: the document's index groups, and the callback that shows the
    /// e-mail view again when the modal closes.
    /// </summary>
    public class DocumentIndexesRequest
    {
        public List<DataItem> SystemIndexes { get; set; }
        public List<DataItem> DocumentIndexes { get; set; }
        public List<DataItem> EmailIndexes { get; set; }
        public FileItem CurrentDocument { get; set; }
        public Action<bool> ShowCustomControl { get; set; }
    }
}
