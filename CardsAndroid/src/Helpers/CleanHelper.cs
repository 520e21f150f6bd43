/*
 * Deletes stored personal, logo and contact images, empties the personal and company network
 * tables, and resets the static cropped-image and logo state. It always returns true once done.
 */
using CardsAndroid.Activities;
using CardsAndroid.NativeClasses;
using CardsPCL.Database;
using System.Threading.Tasks;

namespace CardsAndroid.Helpers
{
    public class CleanHelper
    {
		private static NativeMethods _nativeMethods = new NativeMethods();
		private static DatabaseMethods _databaseMethods = new DatabaseMethods();
		public static async Task<bool> Clear()
		{
			// Unwrap makes the await cover the async lambda's deletions and not just the lambda's
			// start.
			await Task.Factory.StartNew(async () =>
			{
				await _nativeMethods.RemovePersonalImages();
				await _nativeMethods.RemoveLogo();
				await _nativeMethods.RemoveContactImages();
			}).Unwrap();

			_databaseMethods.CleanPersonalNetworksTable();
            _databaseMethods.CleanCompanyNetworksTable();

            EditCompanyDataActivity.CroppedResult = null;
            CompanyDataActivity.CroppedResult = null;
            EditCompanyDataActivity.LogoId = null;
            return true;
		}
    }
}
