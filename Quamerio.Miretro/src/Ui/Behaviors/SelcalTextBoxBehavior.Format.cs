namespace Quamerio.Miretro.Ui.Behaviors
{
    public partial class SelcalTextBoxBehavior
    {
        /// <summary>
        /// Writes the code's letters as two pairs, "AB-CD": the dash follows the second letter
        /// once a third is typed, and at most four letters are kept.
        /// </summary>
        private static string FormatSelcal(string input)
        {
            var letters = input.Replace("-", string.Empty);
            if (letters.Length > 4)
                letters = letters.Substring(0, 4);
            return letters.Length > 2 ? letters.Substring(0, 2) + "-" + letters.Substring(2) : letters;
        }
    }
}
