namespace Cysaren.Enumerators.Exchange
{
    /// <summary>
    /// Process-wide settings
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Gets or sets whether the current security context is used instead of a user name
        /// </summary>
        public static bool UseDefaultCredentials { get; set; }
    }
}
