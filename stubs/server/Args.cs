// Stand-in for the app's server: reads the SQL-style argument list the app sends ('a', N'b', 3, -1.5).
using System.Text;

namespace NorviniaServer;

/// <summary>A rule of the server refused the call; the message goes back to the app as {"message": ...}.</summary>
public class AppError(string message) : Exception(message);

public static class Args
{
    /// <summary>Splits the list into its values: quoted strings lose their quotes ('' becomes '), numbers keep their text.</summary>
    public static List<string> Parse(string s)
    {
        var list = new List<string>();
        s ??= "";
        int i = 0;
        void Ws() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        Ws();
        if (i == s.Length) return list;
        while (true)
        {
            Ws();
            if (i < s.Length && (s[i] == 'N' || s[i] == 'n') && i + 1 < s.Length && s[i + 1] == '\'') i++;
            if (i < s.Length && s[i] == '\'')
            {
                var sb = new StringBuilder();
                for (i++; ; i++)
                {
                    if (i >= s.Length) throw new AppError("Bad arguments: unterminated quoted string.");
                    if (s[i] != '\'') { sb.Append(s[i]); continue; }
                    if (i + 1 < s.Length && s[i + 1] == '\'') { sb.Append('\''); i++; continue; }
                    i++;
                    break;
                }
                list.Add(sb.ToString());
            }
            else
            {
                int start = i;
                if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
                while (i < s.Length && (char.IsAsciiDigit(s[i]) || s[i] == '.')) i++;
                var num = s[start..i];
                if (!decimal.TryParse(num, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out _))
                    throw new AppError($"Bad arguments: expected a quoted string or a number at position {start + 1}.");
                list.Add(num);
            }
            Ws();
            if (i == s.Length) return list;
            if (s[i] != ',') throw new AppError($"Bad arguments: expected ',' at position {i + 1}.");
            i++;
        }
    }
}
