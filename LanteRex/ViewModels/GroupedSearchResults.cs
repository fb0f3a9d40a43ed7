/*
 * Groups file search results under a Heading; SearchResults returns the collection itself, and
 * GroupHeaderDataItem pairs a header text with a count.
 */
using System.Collections.ObjectModel;
using LanteRex.Core.Models;

namespace LanteRex.ViewModels
{
    public class GroupedSearchResults : ObservableCollection<FileItem>
    {
        public string Heading { get; set; }

        public ObservableCollection<FileItem> SearchResults => this;
    }

    public struct GroupHeaderDataItem
    {
        public string Header { get; set; }
        public int Count { get; set; }
    }
}
