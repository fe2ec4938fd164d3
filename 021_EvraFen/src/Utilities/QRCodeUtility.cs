/*
 * Encodes text as a QR code and returns the image as PNG bytes in a Base64 string, passing the
 * rendered bitmap to ImageUtility for the PNG and Base64 step.
 */
namespace EvraFen.Utilities
{
    public abstract class QRCodeUtility
    {
        /// <summary>
        /// Return a text as 'Base64-encoded {PngImage}' to be used like 'image/png;base64'
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetQrCodeAsBase64PngImageData(string data)
        {
            using (QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator())
            {
                // Level H is the highest error-correction level QRCoder offers, so more of the
                // symbol can be damaged and still read, at the cost of a denser code.
                using (var qrCodeData = qrGenerator.CreateQrCode(data, QRCoder.QRCodeGenerator.ECCLevel.H))
                {
                    using (var qrCode = new QRCoder.QRCode(qrCodeData))
                    {
                        using (var qrCodeImage = qrCode.GetGraphic(20))
                        {
                            return ImageUtility.ConvertBitmapToPngBase64String(qrCodeImage);
                        }
                    }
                }
            }
        }
    }
}
