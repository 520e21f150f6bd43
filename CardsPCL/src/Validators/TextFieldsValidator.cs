/*
 * Length checks for text fields; the null-aware variant rejects blank input before measuring,
 * while MaxLengthValidation expects non-null text.
 */
namespace CardsPCL.Validators
{
    public static class TextFieldsValidator
    {
        public static bool MaxLengthAndNullValidation(string field, int size)
        {
            return !string.IsNullOrWhiteSpace(field) && MaxLengthValidation(field, size);
        }

        public static bool MaxLengthValidation(string field, int size)
        {
            return field.Length <= size;
        }
    }
}
