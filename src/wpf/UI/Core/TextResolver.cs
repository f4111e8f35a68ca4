namespace ObvoTia.wpf.UI.Core
{
    /// <summary>
    /// Decodes the texts kept encoded in the code.
    /// </summary>
    public static class TextResolver
    {
        /// <summary>
        /// Every char XOR 0x3F.
        /// </summary>
        public static string Decode(string text)
        {
            // XOR with the same key undoes itself, so encoding a text is this same call. A null
            // text throws.
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char) (chars[i] ^ 0x3F);
            }
            return new string(chars);
        }
    }
}
