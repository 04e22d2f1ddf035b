/// <summary>
/// Uppercases a string's first character; null or empty gives an empty string.
/// </summary>
public static class StringExtensions
{
    public static string UppercaseFirst(this string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }

        return char.ToUpper(s[0]) + s.Substring(1);
    }
}
