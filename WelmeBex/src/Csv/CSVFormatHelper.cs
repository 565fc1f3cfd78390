/*
 * Escapes one CSV field by trimming it and, if it holds a newline, double quote or comma, doubling
 * each quote and wrapping it in quotes; for example, a"b becomes "a""b", and null or empty input
 * gives an empty string.
 */
namespace WelmeBex.Csv
{
    public static class CSVFormatHelper
    {
        public static string ValidateCsvFormat(string inputString)
        {
            string validatedString = string.Empty;

            if (!string.IsNullOrEmpty(inputString))
            {
                validatedString = inputString.Trim();

                if (validatedString.Contains("\n") || validatedString.Contains("\"") || validatedString.Contains(","))
                {
                    validatedString = validatedString.Replace("\"", "\"\"");
                    validatedString = string.Format("{0}{1}{2}", "\"", validatedString, "\"");
                }
            }
            return validatedString;
        }
    }
}
