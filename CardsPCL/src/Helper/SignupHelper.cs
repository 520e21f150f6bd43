/*
 * Supports sign-up: it validates entered fields, creates a company, builds the first card's
 * request model and wraps a sign-up task so errors become translated alerts. Validation reports
 * only the first failed check, so one message is shown at a time.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CardsPCL.Validators;
using SolroBex.Common.HTTP.Constants;
using SolroBex.Common.HTTP.Enums;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using Serilog;

namespace CardsPCL.Helper
{
    public class SignUpHelper
    {
        private readonly IHttpService _httpService;

        public SignUpHelper(IHttpService httpService)
        {
            _httpService = httpService;
        }

        public (bool Result, string Text) CheckReadySignUpToContinue(ISignUpFields fields)
        {
            // PrepareTexts runs before any field is read, so every check below sees its result.
            fields.PrepareTexts();

            // Checks run in order: connection, name, surname, a company required when a position
            // is given, then lengths. For example, a position with a blank company yields
            // enterCompanyName even if the name is also too long.
            var errorText = !_httpService.IsConnected ? TranslationHelper.GetString("checkInternetConnection")
                : string.IsNullOrWhiteSpace(fields.Name) ? TranslationHelper.GetString("enterName")
                : string.IsNullOrWhiteSpace(fields.Surname) ? TranslationHelper.GetString("enterSurname")
                : !string.IsNullOrWhiteSpace(fields.Position) && string.IsNullOrWhiteSpace(fields.Company) ? TranslationHelper.GetString("enterCompanyName")
                : GetLengthErrorText(fields);

            // Ready only when no message was produced; GetLengthErrorText returns string.Empty
            // when all lengths pass.
            return (string.IsNullOrEmpty(errorText), errorText);
        }

        public async Task<IdResponse> CreateCompany(string companyName)
        {
            // Only the trimmed name is sent; a null name stays null.
            var companyCardModel = new CompanyCardModel { Name = companyName?.Trim() };
            return await _httpService.CompanyCreateAsync(companyCardModel);
        }

        /// <summary>
        /// Culture comes from the "ru" entry of CultureStrings.CultureMap, and the card name is the
        /// translated free-card label. A blank position or phone becomes null, names are trimmed
        /// and the email is passed unchanged.
        /// </summary>
        public static async Task<PostCardModel> CreateCardModel(string name, string surname, string phone, string position, string email, int? companyId)
        {
            return new PostCardModel
            {
                Culture = CultureStrings.CultureMap["ru"],
                Name = TranslationHelper.GetString("freeCard"),
                Employment = new EmploymentModel
                {
                    CompanyID = companyId,
                    Position = !string.IsNullOrWhiteSpace(position) ? position.Trim() : null
                },
                Person = new PersonModel
                {
                    FirstName = name?.Trim(),
                    LastName = surname?.Trim(),
                    MobilePhone = !string.IsNullOrWhiteSpace(phone) ? phone.Trim() : null,
                    Email = email
                }
            };
        }

        /// <summary>
        /// Catch order matters: the specific exceptions must come before Exception. Cancellations
        /// are only logged, with no alert.
        /// </summary>
        public static async Task HandlingAuthorizeServerErrors(Func<Task> signUpTask, Action<string> alertAction, Action onErrorFinallyAction = null)
        {
            try
            {
                await signUpTask.Invoke();
            }
            catch (UnhandledServerException e)
            {
                // The server's own exception message is shown to the user unchanged.
                Log.Error(e, "Unhandled server error");
                alertAction.Invoke(e.Message);
            }
            catch (HttpServiceStatusCodeException e)
            {
                Log.Error(e, $"HTTP error with status code {e.StatusCode}");
                // Same Conflict mapping as EnterHelper. Any other status gives the generic alert.
                if (e.StatusCode == HttpStatusCode.Conflict)
                {
                    // A Conflict without a parseable inner code is logged but shows no alert.
                    var error = e.Errors?.FirstOrDefault(x => System.Enum.TryParse(x.Code, true, out InnerCode _));
                    if (error != null && System.Enum.TryParse(error.Code, true, out InnerCode parsedValue))
                        switch (parsedValue)
                        {
                            case InnerCode.RetryTest:
                                alertAction.Invoke(TranslationHelper.GetString("requestReExecutionTimeHasNotYetCome"));
                                break;

                            case InnerCode.AuthenticationTest:
                                alertAction.Invoke(TranslationHelper.GetString("incorrectData") + ". " + TranslationHelper.GetString("tryOnceMore"));
                                break;

                            default:
                                alertAction.Invoke(TranslationHelper.GetString("smthngWentWrong"));
                                break;
                    }
                }
                else
                {
                    alertAction.Invoke(TranslationHelper.GetString("smthngWentWrong"));
                }
            }
            catch (BadRequestException e)
            {
                Log.Error(e, "Bad request error");
                alertAction.Invoke(TranslationHelper.GetString("smthngWentWrong"));
            }
            catch (OperationCanceledException e)
            {
                Log.Error(e, "OperationCanceled error");
            }
            catch (Exception e)
            {
                Log.Error(e, "Unknown error on Sign Up");
                alertAction.Invoke(TranslationHelper.GetString("smthngWentWrong"));
            }
            finally
            {
                // Runs after success as well as after any handled error.
                onErrorFinallyAction?.Invoke();
            }
        }

        private static string GetLengthErrorText(ISignUpFields fields)
        {
            // Limits are 128 characters for name and surname and 256 for company and position. The
            // first field failing MaxLengthValidation gives its message, formatted with that
            // field's label and limit, e.g. the name label and 128. The message ends with a
            // trailing space.
            return !TextFieldsValidator.MaxLengthValidation(fields.Name, 128) ? $"{string.Format(TranslationHelper.GetString("fieldRestriction"), TranslationHelper.GetString("name"), 128)} "
                : !TextFieldsValidator.MaxLengthValidation(fields.Surname, 128) ? $"{string.Format(TranslationHelper.GetString("fieldRestriction"), TranslationHelper.GetString("surname"), 128)} "
                : !TextFieldsValidator.MaxLengthValidation(fields.Company, 256) ? $"{string.Format(TranslationHelper.GetString("fieldRestriction"), TranslationHelper.GetString("companyName"), 256)} "
                : !TextFieldsValidator.MaxLengthValidation(fields.Position, 256) ? $"{string.Format(TranslationHelper.GetString("fieldRestriction"), TranslationHelper.GetString("position"), 256)} "
                : string.Empty;
        }
    }
}
