namespace BuildingDesign
{
    /// <summary>
    /// Declares server data state
    /// </summary>
    public enum ServerDataState
    {
        /// <summary>
        /// Data not requested properly or does not exits locally
        /// </summary>
        Invalid,
        /// <summary>
        /// We're updating data
        /// </summary>
        Updating,
        /// <summary>
        /// Updated or local data is valid 
        /// </summary>
        Valid,
        /// <summary>
        /// Server data is newer version
        /// </summary>
        UpdatesAvailable
    }
}
