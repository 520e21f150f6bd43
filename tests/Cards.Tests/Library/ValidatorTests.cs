/*
 * Runs the shared library's validators on fixed inputs. It covers e-mail checking and trimming,
 * the phone length and character rules, and text length limits, and asserts the exact results the
 * app relies on, including where a validator throws instead of returning false.
 */
using System;
using CardsPCL.Validators;
using Xunit;

namespace Cards.Tests.Library
{
    public class ValidatorTests
    {
        [Fact]
        public void EmailValidatorAcceptsAddressesAndTrims()
        {
            Assert.True(EmailValidator.IsValidEmail("ivan.petrov@mail.example"));
            // EmailValidation trims surrounding spaces before it returns the address, so padded
            // input comes back bare.
            Assert.Equal("a@b.ru", EmailValidator.EmailValidation(" a@b.ru "));
            // Each bad input is passed as the assertion message, so a failure names the one that
            // was wrongly accepted.
            foreach (var bad in new[] { null, "", "ivan", "ivan@mail", "iv an@mail.ru", "a@b@c.ru", "a@b.c" })
                Assert.False(EmailValidator.IsValidEmail(bad), bad);
            // Unlike IsValidEmail, EmailValidation signals an invalid address by throwing
            // FormatException.
            Assert.Throws<FormatException>(() => EmailValidator.EmailValidation("ivan@"));
        }

        [Fact]
        public void PhoneValidatorFlagsTooShortOrTooLongNumbers()
        {
            Assert.True(PhoneValidator.IsValid("+79123456789"));
            Assert.True(PhoneValidator.IsValid("89123456789"));
            Assert.False(PhoneValidator.IsValid(" "));
            Assert.False(PhoneValidator.IsValid("12"));
            // Seventeen digits already fail without extras, while thirty-two pass with
            // isWithExtras, so the flag raises the upper bound.
            Assert.False(PhoneValidator.IsValid(new string('1', 17)));
            Assert.False(PhoneValidator.IsValid(new string('1', 40)));
            Assert.True(PhoneValidator.IsValid(new string('1', 32), isWithExtras: true));
            // Spaces, parentheses and dashes are stripped; the leading plus is kept.
            Assert.Equal("+79123456789", PhoneValidator.DeleteNotValidChars("+7 (912) 345-67-89"));
            Assert.True(PhoneValidator.IsValidChars("+79123456789"));
            Assert.False(PhoneValidator.IsValidChars("12345"));
        }

        [Fact]
        public void LengthValidatorsCountCharacters()
        {
            // The limit is inclusive: three characters pass a limit of 3, and four fail.
            Assert.True(TextFieldsValidator.MaxLengthValidation("abc", 3));
            Assert.False(TextFieldsValidator.MaxLengthValidation("abcd", 3));
            // Whitespace-only text is rejected even though it fits the limit.
            Assert.False(TextFieldsValidator.MaxLengthAndNullValidation("  ", 3));
            // A null text is not guarded here and surfaces as NullReferenceException rather than
            // false.
            Assert.Throws<NullReferenceException>(() => TextFieldsValidator.MaxLengthValidation(null, 3));
        }
    }
}
