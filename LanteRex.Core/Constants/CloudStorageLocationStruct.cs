namespace LanteRex.Core.Constants
{
    /// <summary>A cloud storage region; US-Gov is the default.</summary>
    public struct CloudStorageLocationStruct
    {
        public CloudStorageLocationStruct(string location)
        {
            Location = location;
        }

        public string Location { get; }

        public static CloudStorageLocationStruct UsGov => new CloudStorageLocationStruct("us-gov-west-1");
    }
}
