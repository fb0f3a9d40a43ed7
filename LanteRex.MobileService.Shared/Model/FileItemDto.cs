/*
 * Describes one stored document as the service returns it in file lists, search results and task
 * documents. It also supplies the identifier that GetDocumentRequest sends to fetch the document's
 * content. JSON names are fixed per member by attribute, so renaming a C# property leaves the wire
 * format unchanged, but editing an attribute changes it.
 */
namespace LanteRex.MobileService.Shared.Model
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class FileItemDto
    {
        [JsonProperty("fileId")]
        public int FileId { get; set; }


        /// <summary>
        /// Computed and get-only, so reading JSON never sets it. For example, FileId 42, Version 3
        /// and Extension ".pdf" give "42-3.pdf". The extension must bring its own dot, and a null
        /// extension gives "42-3".
        /// </summary>
        public string FileName => $"{FileId}-{Version}{Extension}";

        [JsonProperty("version")]
        public int Version { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("date")]
        public DateTime Date { get; set; }

        [JsonProperty("entryDate")]
        public DateTime EntryDate { get; set; }

        [JsonProperty("level01Name")]
        public string Level01Name { get; set; }

        [JsonProperty("level01Id")]
        public int Level01Id { get; set; }

        [JsonProperty("level02Name")]
        public string Level02Name { get; set; }

        [JsonProperty("level03Name")]
        public string Level03Name { get; set; }

        [JsonProperty("level04Name")]
        public string Level04Name { get; set; }

        [JsonProperty("level05Name")]
        public string Level05Name { get; set; }

        [JsonProperty("folderId")]
        public int FolderId { get; set; }

        [JsonProperty("sectionValue")]
        public string SectionValue { get; set; }

        [JsonProperty("fileSize")]
        public long FileSize { get; set; }

        [JsonProperty("originalFileName")]
        public string OriginalFileName { get; set; }

        [JsonProperty("securityProfile")]
        public string SecurityProfile { get; set; }

        /// <summary>
        /// A public field rather than a property, still mapped to "indices". It starts as an empty
        /// dictionary, so a reply that lacks the key leaves it empty instead of null.
        /// </summary>
        [JsonProperty("indices")]
        public Dictionary<string, string> Indices = new Dictionary<string, string>();    
    }
}
