namespace DeepSeekDeployModels.Enum
{
    /// <summary>
    /// The date groups of the conversation list.
    /// </summary>
    public enum DataListEnun
    {
        Today,
        Yesterday,
        Last7Day,
        More7Day,
    }
}
