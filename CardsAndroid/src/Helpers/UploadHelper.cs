/*
 * Turns local images into server attachment ids through IHttpService. A model that already has an
 * Id is reused without an upload. Otherwise its bytes are uploaded and the returned Id is written
 * back onto the model, so a later call with the same models does not upload them again. Upload
 * handles a logo first and then a list of images, and UploadContactImg handles one image the same
 * way as the logo.
 */
using CardsAndroid.Models;
using CardsAndroid.NativeClasses;
using SolroBex.Common.HTTP.Constants;
using SolroBex.Common.HTTP.Interfaces;
using SolroBex.Common.HTTP.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;

namespace CardsAndroid.Helpers
{
    public class UploadHelper
    {
        /// <summary>
        /// Resolved from the service locator on each use.
        /// </summary>
        private static IHttpService _httpService => ServiceLocator.Current.GetInstance<IHttpService>();

        public static async Task<AttachmentsUploadModel> Upload(string accessJwt, string udid,
            List<AttachmentAndroidModel> images = null, AttachmentAndroidModel logo = null)
        {
            AttachmentsUploadModel resultObj = new AttachmentsUploadModel();

            // A logo with no bytes is ignored entirely, even if it has an Id.
            if (logo?.ImageBytes is not null)
            {
                if (logo.Id.HasValue)
                {
                    resultObj.LogoId = logo.Id.Value;
                }
                else
                {
                    var idResponse =
                        await _httpService.AttachmentsUploadAsync(logo.ImageBytes);
                    // On the 401 status the whole call returns a fresh model that carries only the
                    // upload-401 code in LogoId. Models uploaded earlier in this call keep their
                    // new Ids.
                    if (idResponse.Equals(StatusCodes.statusCode401))
                    {
                        return new AttachmentsUploadModel
                        {
                            LogoId = StatusCodes.imageUploadStatusCode401
                        };
                    }

                    logo.Id = idResponse.Id;
                    resultObj.LogoId = idResponse.Id;
                }
            }

            // Without an image list, AttachmentsIds is never assigned.
            if (images == null)
            {
                return resultObj;
            }

            List<int> idsTemp = new List<int>();
            // Null entries and entries without bytes are skipped. Example: A with Id 5, B with
            // bytes and no Id (its upload returns 9), and C with null bytes give ids [5, 9], and
            // B.Id becomes 9.
            foreach (var item in images.Where(img => img?.ImageBytes is not null))
            {
                if (item.Id.HasValue)
                {
                    idsTemp.Add(item.Id.Value);
                }
                else
                {
                    var idResponse = await _httpService.AttachmentsUploadAsync(item.ImageBytes);
                    if (idResponse.Equals(StatusCodes.statusCode401))
                    {
                        return new AttachmentsUploadModel
                        {
                            LogoId = StatusCodes.imageUploadStatusCode401
                        };
                    }

                    item.Id = idResponse.Id;
                    idsTemp.Add(idResponse.Id);
                }
            }

            resultObj.AttachmentsIds = idsTemp;
            return resultObj;
        }

        public static async Task<AttachmentsUploadModel> UploadContactImg(AttachmentAndroidModel image = null)
        {
            AttachmentsUploadModel result = new AttachmentsUploadModel();

            // With no image, or an image with no bytes, an empty result is returned and nothing is
            // uploaded.
            if (image?.ImageBytes is null)
            {
                return result;
            }

            if (image.Id.HasValue)
            {
                result.LogoId = image.Id.Value;
            }
            else
            {
                var idResponse = await _httpService.AttachmentsUploadAsync(image.ImageBytes);
                if (idResponse.Equals(StatusCodes.statusCode401))
                {
                    return new AttachmentsUploadModel
                    {
                        LogoId = StatusCodes.imageUploadStatusCode401
                    };
                }

                image.Id = idResponse.Id;
                result.LogoId = idResponse.Id;
            }

            return result;
        }

        public static async Task AddPhotosToListAttachment(List<AttachmentAndroidModel> attachmentList,
            AttachmentModel item)
        {
            // Builds an attachment from the item's URL and Id through NativeMethods and appends it
            // once awaited, so the list grows by one entry per call.
            attachmentList.Add(await NativeMethods.GetAttachmentFromUrl(item.Url, item.Id));
        }
    }
}
