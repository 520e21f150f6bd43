/*
 * Checks SignUpHelper's form validation and its conversion of server errors into alert texts.
 * Fields is a stub form whose defaults fail only the company rule once Position is filled. Check
 * runs the validation with the shared HTTP service. HandlingAuthorizeServerErrors runs a request
 * delegate, sends any failure as an alert string and always calls the finishing callback.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using CardsPCL.Helper;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using CommonServiceLocator;
using DeviceStandIn;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using Xunit;

namespace Cards.Tests.Library
{
    public class SignUpHelperTests : LibraryTest
    {
        /// <summary>
        /// The defaults have a padded name, a surname and empty position and company fields.
        /// Prepared records whether the validation called PrepareTexts.
        /// </summary>
        class Fields : ISignUpFields
        {
            public string Name { get; set; } = " Ivan ";
            public string Surname { get; set; } = "Petrov";
            public string Position { get; set; } = "";
            public string Company { get; set; } = "";
            public bool Prepared;
            public void PrepareTexts() => Prepared = true;
        }

        static (bool Result, string Text) Check(Fields fields) =>
            new SignUpHelper(ServiceLocator.Current.GetInstance<IHttpService>()).CheckReadySignUpToContinue(fields);

        [Fact]
        public void FilledFormIsReady()
        {
            var fields = new Fields { Position = "CEO", Company = "Acme" };
            Assert.Equal((true, ""), Check(fields));
            // PrepareTexts runs when the form passes; that call is what sets Prepared.
            Assert.True(fields.Prepared);
        }

        [Fact]
        public void FirstFailingRuleIsReported()
        {
            // The surname rule fails first here, even though position and company are empty too,
            // so the surname is checked before them.
            Assert.Equal(TranslationHelper.GetString("enterSurname"), Check(new Fields { Surname = " " }).Text);
            // With the surname and position filled, the empty company is the first rule that
            // fails.
            Assert.Equal(TranslationHelper.GetString("enterCompanyName"), Check(new Fields { Position = "CEO" }).Text);
            Device.IsConnected = false;
            // While offline, the connection message wins even over a null surname, so connectivity
            // is checked before any field.
            Assert.Equal((false, TranslationHelper.GetString("checkInternetConnection")), Check(new Fields { Surname = null }));
        }

        [Fact]
        public void LengthLimitsNameTheField()
        {
            var text = Check(new Fields { Company = new string('c', 257) }).Text;
            // 257 characters break the 256 limit. The message formats the translated field name
            // and the limit, followed by one space.
            Assert.Equal(string.Format(TranslationHelper.GetString("fieldRestriction"), TranslationHelper.GetString("companyName"), 256) + " ", text);
            // A 128-character name still passes.
            Assert.True(Check(new Fields { Name = new string('n', 128) }).Result);
        }

        [Fact]
        public async Task ServerConflictCodesBecomeAlerts()
        {
            var alerts = new List<string>();
            var finished = 0;
            // Conflict throws when it is called instead of returning a faulted task, so the
            // handler must also catch exceptions thrown synchronously by the delegate.
            Task Conflict(string code) => throw new HttpServiceStatusCodeException("409", HttpStatusCode.Conflict,
                new List<ErrorModel> { new ErrorModel { Code = code } });

            await SignUpHelper.HandlingAuthorizeServerErrors(() => Conflict("retryTest"), alerts.Add, () => finished++);
            await SignUpHelper.HandlingAuthorizeServerErrors(() => Conflict("AuthenticationTest"), alerts.Add, () => finished++);
            await SignUpHelper.HandlingAuthorizeServerErrors(() => Conflict("AlreadyDone"), alerts.Add, () => finished++);
            await SignUpHelper.HandlingAuthorizeServerErrors(() => throw new BadRequestException(), alerts.Add, () => finished++);
            await SignUpHelper.HandlingAuthorizeServerErrors(() => throw new UnhandledServerException("bad json"), alerts.Add, () => finished++);

            Assert.Equal(new[]
            {
                TranslationHelper.GetString("requestReExecutionTimeHasNotYetCome"),
                TranslationHelper.GetString("incorrectData") + ". " + TranslationHelper.GetString("tryOnceMore"),
                TranslationHelper.GetString("smthngWentWrong"),
                TranslationHelper.GetString("smthngWentWrong"),
                "bad json"
            }, alerts);
            // The finishing callback ran once for each of the five failures.
            Assert.Equal(5, finished);
        }
    }
}
