using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using CardsAndroid.Helpers;
using CardsAndroid.Models;
using CardsPCL.Constants;
using CardsPCL.Database;
using SolroBex.Common.HTTP.Helpers;
using Xamarin.Essentials;

namespace CardsAndroid.NativeClasses
{
    /// <summary>
    /// Image files the app keeps on the device: the drafts of images being edited (documents:
    /// personal photos, company logo, contact photo), the offline cache of the card list (QR,
    /// logo and photo per card, named by list index), and images read from a URL or a path.
    /// </summary>
    public class NativeMethods
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        private const string PersonalImagesFolder = "/Documents/PersonalImages";
        private const string LogoFolder = "/Documents/Logo";
        private const string ContactImagesFolder = "/Documents/ContactImages";
        private const string OfflineLogoCache = "/OfflineLogoCache";
        private const string OfflinePhotoCache = "/OfflinePhotoCache";

        /// <summary>
        /// The app's private files folder, without a trailing slash.
        /// </summary>
        public static string BasePath => FileSystem.AppDataDirectory;

        private static string QrCachePath => BasePath + AndroidDirectories.AppOfflineQrCache;

        public static async Task<AttachmentAndroidModel> DownloadFromUrl(string url, int? id = null)
        {
            var bytes = await _httpClient.GetByteArrayAsync(url);
            return ImageHelper.GetAttachmentFromByteArray(bytes, url, id);
        }

        public static Task<AttachmentAndroidModel> GetAttachmentFromUrl(string url, int id)
        {
            return DownloadFromUrl(url, id);
        }

        /// <summary>
        /// Throws ImageFormatException when the file is not an image the server accepts.
        /// </summary>
        public static AttachmentAndroidModel GetAttachmentFromLocal(string path)
        {
            var bytes = File.ReadAllBytes(path);
            FormatParser.BytesToImageFormat(bytes);
            return ImageHelper.GetAttachmentFromByteArray(bytes);
        }

        /// <summary>
        /// Writes one card's images under its index in the list; a missing image is not written.
        /// </summary>
        public Task CacheCardOffline(Bitmap qr, Bitmap logo, int index, Bitmap photo)
        {
            return Task.Run(() =>
            {
                SaveJpeg(QrCachePath, index, qr);
                SaveJpeg(BasePath + OfflineLogoCache, index, logo);
                SaveJpeg(BasePath + OfflinePhotoCache, index, photo);
            });
        }

        public int GetCountCachedQrs() => CountFiles(QrCachePath);

        public int GetCountCachedLogos() => CountFiles(BasePath + OfflineLogoCache);

        public int GetCountCachedPhotos() => CountFiles(BasePath + OfflinePhotoCache);

        /// <summary>
        /// The cards stored in the database with their cached images, in list order; the model's
        /// images are null where no file was cached.
        /// </summary>
        public Task<List<QrModelAndroid>> GetCachedCards()
        {
            return Task.Run(() =>
            {
                var cards = new DatabaseMethods().GetCards();
                var result = new List<QrModelAndroid>();

                for (var index = 0; index < cards.Count; index++)
                {
                    var card = cards[index];
                    result.Add(new QrModelAndroid
                    {
                        Id = card.Id,
                        Name = card.Name,
                        IsPrimary = card.IsPrimary,
                        Url = card.Url,
                        Employment = card.Employment,
                        Person = card.Person,
                        SocialVisability = card.SocialVisability,
                        Subscription = card.Subscription,
                        QrImage = ReadCached(QrCachePath, index)?.Bitmap,
                        LogoImage = ReadCached(BasePath + OfflineLogoCache, index),
                        PhotoImage = ReadCached(BasePath + OfflinePhotoCache, index)
                    });
                }

                return result;
            });
        }

        public Task RemoveOfflineCache() => RemoveFolders(QrCachePath, BasePath + OfflineLogoCache, BasePath + OfflinePhotoCache);

        public Task RemovePersonalImages() => RemoveFolders(BasePath + PersonalImagesFolder);

        public Task RemoveLogo() => RemoveFolders(BasePath + LogoFolder);

        public Task RemoveContactImages() => RemoveFolders(BasePath + ContactImagesFolder);

        /// <summary>
        /// The company logo chosen on the company screen and not uploaded yet, or null.
        /// </summary>
        public Task<AttachmentAndroidModel> GetDocumentsLogo() => Task.Run(() => ReadDocument(BasePath + LogoFolder));

        /// <summary>
        /// The contact photo PrepareImage kept for the next contact update, or null.
        /// </summary>
        public Task<AttachmentAndroidModel> GetDocumentsContact() => Task.Run(() => ReadDocument(BasePath + ContactImagesFolder));

        /// <summary>
        /// Keeps the company logo (or none) for EditCompanyProcessActivity to upload; false if it
        /// can't be written.
        /// </summary>
        public Task<bool> PrepareLogo(AttachmentAndroidModel logo) => Prepare(BasePath + LogoFolder, logo);

        /// <summary>
        /// Keeps the contact's photo (or none) for the contact update; false if it can't be written.
        /// </summary>
        public Task<bool> PrepareImage(AttachmentAndroidModel attachment) => Prepare(BasePath + ContactImagesFolder, attachment);

        private static Task<bool> Prepare(string folder, AttachmentAndroidModel attachment)
        {
            return Task.Run(() =>
            {
                try
                {
                    SaveDocument(folder, attachment);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Writes the image to the cache folder so another screen (the cropper) can open it.
        /// </summary>
        public Task<Android.Net.Uri> ExportBitmapAndGetUri(AttachmentAndroidModel attachment)
        {
            return Task.Run(() =>
            {
                var file = new Java.IO.File(Application.Context.CacheDir, $"export_{System.Guid.NewGuid()}.jpeg");
                using (var stream = File.Create(file.AbsolutePath))
                {
                    attachment.Bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                }

                return Android.Net.Uri.FromFile(file);
            });
        }

        private static void SaveJpeg(string folder, int index, Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return;
            }

            Directory.CreateDirectory(folder);
            using (var stream = File.Create($"{folder}/{index}.jpeg"))
            {
                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 95, stream);
            }
        }

        private static AttachmentAndroidModel ReadCached(string folder, int index)
        {
            var path = $"{folder}/{index}.jpeg";
            return File.Exists(path) ? ImageHelper.GetAttachmentFromByteArray(File.ReadAllBytes(path)) : null;
        }

        private static int CountFiles(string folder)
        {
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.jpeg").Length : 0;
        }

        private static Task RemoveFolders(params string[] folders)
        {
            return Task.Run(() =>
            {
                foreach (var folder in folders.Where(Directory.Exists))
                {
                    Directory.Delete(folder, true);
                }
            });
        }

        /// <summary>
        /// One draft per folder: the file is named by the server id ("new" before upload) so the
        /// upload reuses an id the server already has.
        /// </summary>
        private static void SaveDocument(string folder, AttachmentAndroidModel attachment)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }

            if (attachment?.ImageBytes == null)
            {
                return;
            }

            Directory.CreateDirectory(folder);
            File.WriteAllBytes($"{folder}/{attachment.Id?.ToString() ?? "new"}{attachment.FileFormat}", attachment.ImageBytes);
        }

        private static AttachmentAndroidModel ReadDocument(string folder)
        {
            var path = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
            if (path == null)
            {
                return null;
            }

            int? id = int.TryParse(System.IO.Path.GetFileNameWithoutExtension(path), out var value) ? value : null;
            return ImageHelper.GetAttachmentFromByteArray(File.ReadAllBytes(path), null, id);
        }
    }
}
