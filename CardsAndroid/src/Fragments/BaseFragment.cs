/*
 * Serves as the base for the app's fragments. It supplies shared services resolved at
 * construction, hands OnCreateView to each subclass's ProvideFragmentView, and handles runtime
 * permissions. A permission flow goes from a check, to a request, to OnRequestPermissionsResult.
 * The request can pass through a caller's rationale popup, which receives the request action. For
 * the shared request code, the result handler shows a toast on any denial or invokes
 * OnPermissionGranted when everything is granted. SimpleCatchResult wraps async calls and turns
 * failures into a toast and back navigation, a logout, or a null result.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CardsAndroid.Activities;
using CardsAndroid.Analytics;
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
using Fragment = AndroidX.Fragment.App.Fragment;

namespace CardsAndroid.Fragments
{
    public abstract class BaseFragment : Fragment
    {
        /// <summary>
        /// One request code is used for every permission request here. OnRequestPermissionsResult
        /// handles only results carrying this code and passes any other code to the base class.
        /// </summary>
        private const int PermissionsRequestCode = 1000;

        private protected readonly AggregateAnalytics _analytics = new AggregateAnalytics();
        private protected readonly DatabaseMethods _databaseMethods = new DatabaseMethods();
        /// <summary>
        /// Resolved from the service locator when the fragment is constructed, so the locator has
        /// to be configured before any subclass is instantiated.
        /// </summary>
        private protected readonly ILogger _logger = ServiceLocator.Current.GetInstance<ILogger>();
        private protected readonly IHttpService _httpService = ServiceLocator.Current.GetInstance<IHttpService>();
        private protected readonly ISubscriptionService _subscriptionService = ServiceLocator.Current.GetInstance<ISubscriptionService>();

        private protected AlertDialog.Builder _alertBuilder;
        
        
        /// <summary>
        /// Delegates view creation, so each subclass only supplies its layout through
        /// ProvideFragmentView.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup parent, Bundle savedInstanseState)
        {
            return ProvideFragmentView(inflater, parent, savedInstanseState);
        }

        public abstract View ProvideFragmentView(LayoutInflater inflater, ViewGroup parent, Bundle savedInstanceState);


        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode != PermissionsRequestCode)
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                return;
            }

            // A null or empty result array counts as a denial, and so does any single entry that
            // is not granted. For example, camera granted but storage denied still shows the
            // toast.
            if (grantResults == null ||
                grantResults.Length == 0 ||
                grantResults.Any(grantResult => grantResult != Permission.Granted))
            {
                Toast.MakeText(Activity, TranslationHelper.GetString("permissionsNeeded"), ToastLength.Short)?.Show();
            }
            else
            {
                // The default callback throws NotImplementedException, so a subclass that requests
                // permissions has to set or override OnPermissionGranted.
                OnPermissionGranted.Invoke();
            }
        }

        public virtual Action OnPermissionGranted { get; set; } = () => throw new NotImplementedException();

        /// <summary>
        /// Returns false when both image and camera checks pass. Otherwise it starts the request
        /// flow and returns true, so the caller should wait for OnPermissionGranted instead of
        /// going ahead.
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
            // If Android asks for a rationale on any listed permission, the caller's popup
            // receives ShowCameraAndImagePermission to run after its explanation; otherwise the
            // system dialog is requested directly. Because && binds tighter than ||, the
            // media-images check counts only on API 33 and up.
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
            // Below API 23 permissions are granted at install time, so no request is made.
            if (SdkLowerThen(BuildVersionCodes.M))
            {
                return;
            }

            var permissionList = new List<string> { Manifest.Permission.Camera };

            // Before API 33 the storage permissions are requested. From API 33 onward
            // READ_MEDIA_IMAGES, which earlier levels do not know, is requested instead.
            if (SdkLowerThen(BuildVersionCodes.Tiramisu))
            {
                permissionList.Add(Manifest.Permission.WriteExternalStorage);
                permissionList.Add(Manifest.Permission.ReadExternalStorage);
            }
            else
            {
                permissionList.Add(Manifest.Permission.ReadMediaImages);
            }

            ActivityCompat.RequestPermissions(Activity, permissionList.ToArray(), PermissionsRequestCode);
        }

        /// <summary>
        /// Unlike the camera and contact variants, the popup receives no continuation, so it has to
        /// start the request itself.
        /// </summary>
        private protected void RequestStoragePermission(Action showPopUp)
        {
            if (ShouldShowRequestPermissionRationale(Manifest.Permission.ReadExternalStorage) ||
                SdkUpperOrEquals(BuildVersionCodes.Tiramisu) && ShouldShowRequestPermissionRationale(Manifest.Permission.ReadMediaImages))
            {
                showPopUp.Invoke();
            }
            else
            {
                ShowStoragePermission();
            }
        }
        private protected void ShowStoragePermission()
        {
            // Unlike the camera and contact requests, this one has no API 23 guard.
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

            ActivityCompat.RequestPermissions(Activity, permissionList.ToArray(), PermissionsRequestCode);
        }

        private protected bool CheckCameraPermission()
        {
            // Counts as granted below API 23. On API 21, for example, this returns true without
            // checking anything.
            return !SdkUpperOrEquals(BuildVersionCodes.M) || ContextCompat.CheckSelfPermission(Activity, Manifest.Permission.Camera) == Permission.Granted;
        }

        private protected bool CheckStoragePermission()
        {
            if (SdkUpperOrEquals(BuildVersionCodes.M))
            {
                // This evaluates as (read and write granted) or API 33+. So from API 33 it returns
                // true whatever the storage grants are.
                return Activity.CheckSelfPermission(Manifest.Permission.ReadExternalStorage) == Permission.Granted &&
                       Activity.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted ||
                       SdkUpperOrEquals(BuildVersionCodes.Tiramisu);
            }

            return true;
        }

        private protected bool CheckImagePermission()
        {
            // Either storage permission alone is enough, and on API 33+ a granted
            // READ_MEDIA_IMAGES also counts. Below API 23 the result is always true.
            return !SdkUpperOrEquals(BuildVersionCodes.M) ||
                   Activity.CheckSelfPermission(Manifest.Permission.ReadExternalStorage) == Permission.Granted ||
                   Activity.CheckSelfPermission(Manifest.Permission.WriteExternalStorage) == Permission.Granted ||
                   SdkUpperOrEquals(BuildVersionCodes.Tiramisu) && Activity.CheckSelfPermission(Manifest.Permission.ReadMediaImages) == Permission.Granted;
        }

        private protected void ToastAndBack(string message)
        {
            Toast.MakeText(Activity, message, ToastLength.Long)?.Show();
            // Shows the message first, then leaves the screen through the activity's back
            // handling.
            Activity.OnBackPressed();
        }

        /// <summary>
        /// Returns func's result on success. On failure it returns null after the matching side
        /// effect: an UnhandledServerException shows its message and goes back; an
        /// UnauthorizedAccessException logs out and opens onboarding; anything else is logged, then
        /// shows a generic toast and goes back. The class constraint makes default null, so callers
        /// have to check for null.
        /// </summary>
        private protected async Task<T> SimpleCatchResult<T>(Func<Task<T>> func) where T : class
        {
            try
            {
                return await func();
            }
            catch (UnhandledServerException e)
            {
                ToastAndBack(e.Message);
            }
            catch (UnauthorizedAccessException)
            {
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
            // Logs the user out before starting onboarding, so the next screen opens without a
            // session.
            LogOutClass.LogOut(Activity);

            var intent = new Intent(Activity, typeof(OnBoardingActivity));
            StartActivity(intent);
        }

        private bool SdkUpperOrEquals(BuildVersionCodes buildVersionCodes)
        {
            // Compares against the API level of the device the app is running on.
            return Build.VERSION.SdkInt >= buildVersionCodes;
        }
        
        private bool SdkLowerThen(BuildVersionCodes buildVersionCodes)
        {
            return Build.VERSION.SdkInt < buildVersionCodes;
        }


        /// <summary>
        /// Same contract as IsNeedRequestCameraAndImagePermission. It returns false when both
        /// contact permissions are granted; otherwise it starts the request and returns true.
        /// </summary>
        public bool IsNeedRequestContactPermission(Action<Action> showPopUp)
        {
            if (CheckContactPermission())
            {
                return false;
            }

            RequestContactPermission(showPopUp);

            return true;
        }

        private void RequestContactPermission(Action<Action> showPopUp)
        {
            // On API 33 and up the popup is always shown first, whatever the rationale flags say.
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
        }

        private void ShowContactPermission()
        {
            if (SdkLowerThen(BuildVersionCodes.M))
            {
                return;
            }

            // Both contact permissions are requested together, matching CheckContactPermission,
            // which needs both.
            var permissionList = new List<string> { Manifest.Permission.WriteContacts, Manifest.Permission.ReadContacts };

            ActivityCompat.RequestPermissions(Activity, permissionList.ToArray(), PermissionsRequestCode);
        }

        private protected bool CheckContactPermission()
        {
            // Write and read contacts both have to be granted. Below API 23 the result is always
            // true.
            return !SdkUpperOrEquals(BuildVersionCodes.M) ||
                   Activity.CheckSelfPermission(Manifest.Permission.WriteContacts) == Permission.Granted &&
                   Activity.CheckSelfPermission(Manifest.Permission.ReadContacts) == Permission.Granted;
        }
    }
}
