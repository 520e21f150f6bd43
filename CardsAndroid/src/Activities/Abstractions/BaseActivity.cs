/*
 * Gives screens shared services, runtime permission checks and requests, and common error
 * handling. A screen calls IsNeedRequestCameraAndImagePermission or
 * IsNeedRequestContactPermission. When access is missing, these either request it at once or hand
 * the request to the caller's popup. The system's answer comes back to OnRequestPermissionsResult,
 * which runs OnPermissionGranted only when every requested permission was granted. Below API 23
 * nothing is requested, and from API 33 media images replace the external storage pair.
 * SimpleCatchResult wraps server calls and turns failures into a toast and leaving the screen, or
 * into a logout.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CardsAndroid.Analytics;
using CardsAndroid.Interfaces;
using CardsAndroid.NativeClasses;
using CardsPCL.Database;
using CardsPCL.Interfaces;
using CardsPCL.Localization;
using SolroBex.Common.HTTP.Exceptions;
using SolroBex.Common.HTTP.Interfaces;
using Serilog;
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CardsAndroid.Activities.Abstractions
{
    /// <summary>
    /// The Activity twin of BaseFragment: base for screens that need camera, storage, media or
    /// contact permissions, plus shared services and error handling. All requests share one
    /// request code, so only one permission request can be in flight at a time.
    /// </summary>
    public abstract class BaseActivity : AppCompatActivity, IPermissionGranted
    {
        /// <summary>
        /// Results with any other request code are passed on to the base class untouched, so a
        /// subclass can run its own requests under a different code.
        /// </summary>
        private const int PermissionsRequestCode = 1000;

        private protected readonly AggregateAnalytics _firebaseAnalyticsWrapper = new AggregateAnalytics();
        private protected readonly DatabaseMethods _databaseMethods = new DatabaseMethods();
        /// <summary>
        /// Resolved when each activity object is constructed, so the service locator has to be
        /// configured before any screen is created.
        /// </summary>
        private protected readonly ILogger _logger = ServiceLocator.Current.GetInstance<ILogger>();
        private protected readonly IHttpService _httpService = ServiceLocator.Current.GetInstance<IHttpService>();
        private protected readonly ISubscriptionService _subscriptionService = ServiceLocator.Current.GetInstance<ISubscriptionService>();
        private protected readonly NativeMethods _nativeMethods = new NativeMethods();
        private protected readonly PictureMethods _pictureMethods = new PictureMethods();

        /// <summary>
        /// Null here; a subclass that shows dialogs creates it, as EditActivity does in OnCreate.
        /// </summary>
        private protected AlertDialog.Builder _alertBuilder;

        /// <summary>
        /// The stored session (access token, account e-mail) lives in the database.
        /// </summary>
        private protected DatabaseMethods _authService => _databaseMethods;

        /// <summary>
        /// Same object as _authService; both names reach the one DatabaseMethods instance.
        /// </summary>
        private protected DatabaseMethods CardsDb => _databaseMethods;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode != PermissionsRequestCode)
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                return;
            }

            // An empty or missing result array counts as refused, and so does a single denied
            // entry. With camera granted and storage denied, the toast shows and
            // OnPermissionGranted does not run.
            if (grantResults == null ||
                grantResults.Length == 0 ||
                grantResults.Any(grantResult => grantResult != Permission.Granted))
            {
                Toast.MakeText(this, TranslationHelper.GetString("permissionsNeeded"), ToastLength.Short)?.Show();
            }
            else
            {
                OnPermissionGranted.Invoke();
            }
        }

        /// <summary>
        /// The screen must set this before a grant can arrive; the default throws
        /// NotImplementedException when invoked.
        /// </summary>
        public virtual Action OnPermissionGranted { get; set; } = () => throw new NotImplementedException();

        /// <summary>
        /// Returns false when camera and image access are both present, so the caller can go ahead.
        /// Otherwise it starts the request and returns true, and the caller continues from
        /// OnPermissionGranted.
        /// </summary>
        public bool IsNeedRequestCameraAndImagePermission(Action<Action> showPopUp)
        {
            if (CheckImagePermission() && CheckCameraPermission())
            {
                return false;
            }

            RequestCameraAndImagePermission(showPopUp);

            return true;
        }

        private protected void RequestCameraAndImagePermission(Action<Action> showPopUp)
        {
            // If Android asks for a rationale for any of these permissions, the caller's popup
            // receives ShowCameraAndImagePermission to run after explaining. Otherwise the system
            // dialog opens directly. Media images are only checked from API 33.
            if (ShouldShowRequestPermissionRationale(Manifest.Permission.Camera) ||
                ShouldShowRequestPermissionRationale(Manifest.Permission.ReadExternalStorage) ||
                SdkUpperOrEquals(BuildVersionCodes.Tiramisu) && ShouldShowRequestPermissionRationale(Manifest.Permission.ReadMediaImages))
            {
                showPopUp.Invoke(ShowCameraAndImagePermission);
            }
            else
            {
                ShowCameraAndImagePermission();
            }
        }

        private protected void ShowCameraAndImagePermission()
        {
            // Below API 23 permissions are granted at install time, so there is nothing to
            // request.
            if (SdkLowerThen(BuildVersionCodes.M))
            {
                return;
            }

            var permissionList = new List<string> { Manifest.Permission.Camera };

            // Up to API 32 camera is requested together with write and read external storage. From
            // API 33 it is requested with ReadMediaImages instead.
            if (SdkLowerThen(BuildVersionCodes.Tiramisu))
            {
                permissionList.Add(Manifest.Permission.WriteExternalStorage);
                permissionList.Add(Manifest.Permission.ReadExternalStorage);
            }
            else
            {
                permissionList.Add(Manifest.Permission.ReadMediaImages);
            }

            ActivityCompat.RequestPermissions(this, permissionList.ToArray(), PermissionsRequestCode);
        }

        /// <summary>
        /// Makes the same storage or media choice as ShowCameraAndImagePermission, but without
        /// camera, under the shared request code.
        /// </summary>
        private protected void ShowStoragePermission()
        {
            var permissionList = new List<string>();

            if (SdkLowerThen(BuildVersionCodes.Tiramisu))
            {
                permissionList.Add(Manifest.Permission.WriteExternalStorage);
                permissionList.Add(Manifest.Permission.ReadExternalStorage);
            }
            else
            {
                permissionList.Add(Manifest.Permission.ReadMediaImages);
            }

            ActivityCompat.RequestPermissions(this, permissionList.ToArray(), PermissionsRequestCode);
        }

        private protected bool CheckCameraPermission()
        {
            return !SdkUpperOrEquals(BuildVersionCodes.M) || ContextCompat.CheckSelfPermission(this, Manifest.Permission.Camera) == Permission.Granted;
        }

        private protected bool CheckStoragePermission()
        {
            if (SdkUpperOrEquals(BuildVersionCodes.M))
            {
                // Because && binds tighter than ||, this is true on API 33 and later whatever the
                // two storage permissions are. Below API 23 the method returns true as well.
                return CheckSelfPermission(Manifest.Permission.ReadExternalStorage) == Permission.Granted &&
                       CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted ||
                       SdkUpperOrEquals(BuildVersionCodes.Tiramisu);
            }

            return true;
        }

        private protected bool CheckImagePermission()
        {
            // Either read or write storage is enough; from API 33 media images also counts. Below
            // API 23 the result is always true.
            return !SdkUpperOrEquals(BuildVersionCodes.M) ||
                   CheckSelfPermission(Manifest.Permission.ReadExternalStorage) == Permission.Granted ||
                   CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted ||
                   SdkUpperOrEquals(BuildVersionCodes.Tiramisu) && CheckSelfPermission(Manifest.Permission.ReadMediaImages) == Permission.Granted;
        }

        private protected void ToastAndBack(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long)?.Show();
            OnBackPressed();
        }

        /// <summary>
        /// On failure the error is handled here and the caller gets null, the default for a class
        /// type. Callers treat null as "stop, already reported".
        /// </summary>
        private protected async Task<T> SimpleCatchResult<T>(Func<Task<T>> func) where T : class
        {
            try
            {
                return await func();
            }
            catch (UnhandledServerException e)
            {
                // The exception message is shown as is, and the screen is left.
                ToastAndBack(e.Message);
            }
            catch (UnauthorizedAccessException)
            {
                // Refused access is handled as a session taken by another device: the user is
                // logged out and sent to onboarding.
                ShowSeveralDevicesRestriction();
            }
            catch (Exception e)
            {
                _logger.Error(e, "SimpleCatchResult error");
                ToastAndBack(TranslationHelper.GetString("smthngWentWrong"));
            }

            return default;
        }

        private protected void ShowSeveralDevicesRestriction()
        {
            // Logs out first, then opens onboarding; this activity itself is not finished here.
            LogOutClass.LogOut(this);

            StartActivity(new Intent(this, typeof(OnBoardingActivity)));
        }

        /// <summary>
        /// EditCompanyProcessLogic reports the company it saved, as JSON holding the server's id.
        /// </summary>
        private protected void InfoBlockJsonProcessing(string companyJson)
        {
            // Only written to the debug log; nothing here reads the JSON further.
            _logger.Debug("Company saved: {CompanyJson}", companyJson);
        }

        /// <summary>
        /// EditCompanyProcessLogic reports that the card now has a company (it was just created).
        /// </summary>
        private protected void CompanyBlockVisibilityChanger(bool hasCompany)
        {
            // Writes a static, so EditActivity's company button opens the edit form instead of the
            // add form on its next tap.
            EditActivity.CardHasCompany = hasCompany;
        }

        private bool SdkUpperOrEquals(BuildVersionCodes buildVersionCodes)
        {
            return Build.VERSION.SdkInt >= buildVersionCodes;
        }

        private bool SdkLowerThen(BuildVersionCodes buildVersionCodes)
        {
            return Build.VERSION.SdkInt < buildVersionCodes;
        }

        /// <summary>
        /// Unlike the camera path, from API 33 a missing contact permission always goes through the
        /// popup, whether or not Android asks for a rationale.
        /// </summary>
        public bool IsNeedRequestContactPermission(Action<Action> showPopUp)
        {
            if (CheckContactPermission())
            {
                return false;
            }

            if (ShouldShowRequestPermissionRationale(Manifest.Permission.WriteContacts) ||
                ShouldShowRequestPermissionRationale(Manifest.Permission.ReadContacts) ||
                SdkUpperOrEquals(BuildVersionCodes.Tiramisu))
            {
                showPopUp.Invoke(ShowContactPermission);
            }
            else
            {
                ShowContactPermission();
            }

            return true;
        }

        private void ShowContactPermission()
        {
            if (SdkLowerThen(BuildVersionCodes.M))
            {
                return;
            }

            ActivityCompat.RequestPermissions(this, new[] { Manifest.Permission.WriteContacts, Manifest.Permission.ReadContacts }, PermissionsRequestCode);
        }

        private protected bool CheckContactPermission()
        {
            // Both write and read contacts are required; below API 23 the result is always true.
            return !SdkUpperOrEquals(BuildVersionCodes.M) ||
                   CheckSelfPermission(Manifest.Permission.WriteContacts) == Permission.Granted &&
                   CheckSelfPermission(Manifest.Permission.ReadContacts) == Permission.Granted;
        }
    }
}
