/*
 * Replaces single-backtick inline code in release-note markdown with bold text, and returns an
 * empty string for null or blank input.
 */
using System.Text.RegularExpressions;

namespace mireTro.Installer.ViewModels;

internal static partial class ReleaseNotesMarkdownNormalizer
{
    public static string Normalize(string markdown)
    {
        if (string.IsNullOrWhiteSpace(markdown))
        {
            return string.Empty;
        }

        return InlineCodeRegex().Replace(markdown, "**$1**");
    }

    /// <summary>
    /// Backticks next to another backtick are skipped, so ``x`` stays as written; `a` becomes
    /// **a**, and a span never crosses a line break.
    /// </summary>
    [GeneratedRegex(@"(?<!`)`([^`\r\n]+)`(?!`)")]
    private static partial Regex InlineCodeRegex();
}
