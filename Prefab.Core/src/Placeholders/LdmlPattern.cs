using System.Text;

namespace Prefab.Core.Placeholders;

/// <summary>Splits an LDML (Unicode date format) pattern into field runs and literal text.</summary>
public static class LdmlPattern
{
    /// <summary>Each run of one ASCII letter is a field; anything else is literal, with text in
    /// single quotes taken as it is and two single quotes standing for one.</summary>
    public static List<LdmlToken> Parse(string pattern)
    {
        List<LdmlToken> tokens = [];
        StringBuilder literal = new();
        int i = 0;
        while (i < pattern.Length)
        {
            char c = pattern[i];
            if (c == '\'')
            {
                if (i + 1 < pattern.Length && pattern[i + 1] == '\'')
                {
                    literal.Append('\'');
                    i += 2;
                    continue;
                }
                // A quoted stretch runs to the next lone quote, or to the end when none closes it.
                i++;
                while (i < pattern.Length)
                {
                    if (pattern[i] == '\'')
                    {
                        if (i + 1 < pattern.Length && pattern[i + 1] == '\'') { literal.Append('\''); i += 2; continue; }
                        i++;
                        break;
                    }
                    literal.Append(pattern[i++]);
                }
                continue;
            }
            if (char.IsAsciiLetter(c))
            {
                int start = i;
                while (i < pattern.Length && pattern[i] == c) i++;
                Flush();
                tokens.Add(new LdmlToken(true, c, i - start, pattern[start..i]));
                continue;
            }
            literal.Append(c);
            i++;
        }
        Flush();
        return tokens;

        void Flush()
        {
            if (literal.Length == 0) return;
            tokens.Add(new LdmlToken(false, '\0', 0, literal.ToString()));
            literal.Clear();
        }
    }
}
