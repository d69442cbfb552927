namespace Q.MainExecute.Services.WebAPI
{
    /// <summary>
    /// Shape of the folder returned by a create-folder call; create_at is a raw long here, not a
    /// DateTime.
    /// </summary>
    class FolderInfo
    {
        public long id { get; set; }
        public string name { get; set; }
        public long create_at { get; set; }
    }
    class CreateFolderResult : Models.APIResult.ResultModelBase
    {
        public FolderInfo folder { get; set; }
    }
}
