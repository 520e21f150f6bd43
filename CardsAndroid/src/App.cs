using System;
using System.Globalization;
using Android.App;
using Android.Runtime;
using CardsPCL;
using CardsPCL.Helper;
using CommonServiceLocator;
using Microsoft.Extensions.Configuration;
using SolroBex.Common.HTTP.Interfaces;
using Xamarin.Essentials;

namespace CardsAndroid
{
    /// <summary>
    /// The process-wide start of the app, before any screen: configuration, services, language and
    /// the device id the server knows this install by.
    /// </summary>
    [Application]
    public class App : Application
    {
        /// <summary>
        /// The file the camera writes its photo into; PictureMethods.TakeAPicture sets it.
        /// </summary>
        public static Java.IO.File File { get; set; }

        public App(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // An environment variable (e.g. ApiSettings__Url) overrides the file, so a run can point
            // the app at a server on another loopback port.
            using (var stream = Assets.Open("appsettings.json"))
            {
                CommonBootstrapper.Initialize(new ConfigurationBuilder().AddJsonStream(stream).AddEnvironmentVariables().Build());
            }

            // Every authorized request carries the language, so it is set before any screen runs.
            var httpService = ServiceLocator.Current.GetInstance<IHttpService>();
            LaunchPreferences.StartSetUp(() => CultureInfo.CurrentUICulture, culture =>
            {
                AppSettings.SettingsCulture = culture;
                httpService.SetCulture(culture);
            });

            // Generated once per install; the screens read it and never write it.
            if (!Preferences.ContainsKey("Udid"))
            {
                Preferences.Set("Udid", Guid.NewGuid().ToString());
            }
        }
    }
}
