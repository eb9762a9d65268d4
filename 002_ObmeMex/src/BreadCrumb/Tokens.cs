namespace ObmeMex.BreadCrumb
{
    /// <summary>
    /// Separators used in the breadcrumb cookie value.
    /// </summary>
    public static class Tokens
    {
        /// <summary>
        /// Separates breadcrumb entries in the cookie value; must not appear inside an entry.
        /// </summary>
        public const char ItemSeparator = '!';
        /// <summary>
        /// Separates the fields of one breadcrumb entry.
        /// </summary>
        public const char ItemPropertySeparator = '^';
    }
}
