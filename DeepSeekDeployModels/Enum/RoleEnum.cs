namespace DeepSeekDeployModels.Enum
{
    /// <summary>
    /// Where a chat item stands: Left is the AI's reply, Right the user's message, Center a tip.
    /// </summary>
    public enum RoleEnum
    {
        Left,
        Right,
        Center,
        /// <summary>The user's message: the same value as Right.</summary>
        用户发送 = Right,
    }
}
