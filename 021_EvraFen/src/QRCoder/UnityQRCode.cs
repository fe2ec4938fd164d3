using System;
using System.Collections.Generic;
using UnityEngine;

namespace QRCoder
{
    /// <summary>
    /// Unity QR Code Generator
    /// </summary>
    /// <example>
    /// <code>
    /// var qrText = "Hello world";
    /// var qrGenerator = new QRCodeGenerator();
    /// var qrCodeData = qrGenerator.CreateQrCode(qrText, QRCodeGenerator.ECCLevel.Q);
    /// var qrCode = new UnityQRCode(qrCodeData);
    /// </code>
    /// </example>
    public class UnityQRCode : AbstractQRCode<Texture2D>
    {
        /// <summary>
        /// GetGraphic reads QrCodeData.ModuleMatrix as rows of booleans, where true paints the dark
        /// colour.
        /// </summary>
        public UnityQRCode(QRCodeData data) : base(data) { }

        /// <summary>
        /// Returns a texture with black and white pixels.
        /// </summary>
        /// <param name="pixelsPerModule">Size of 1 qr code module in pixels.</param>
        /// <returns>Unity texture.</returns>
        public override Texture2D GetGraphic(int pixelsPerModule) {
            return GetGraphic(pixelsPerModule, Color.black, Color.white);
        }


        /// <summary>
        /// Returns a texture with custom color pixels.
        /// </summary>
        /// <param name="pixelsPerModule">Size of 1 qr code module in pixels.</param>
        /// <param name="darkColorHtmlHex">String with HTML hex code, i.e. 0x00aaff (no alpha value) or 00aaff</param>
        /// <param name="lightColorHtmlHex">String with HTML hex code, i.e. 0x00aaff (no alpha value) or 00aaff</param>
        /// <returns>Unity texture.</returns>
        public Texture2D GetGraphic(int pixelsPerModule, string darkColorHtmlHex, string lightColorHtmlHex) {
            return GetGraphic(pixelsPerModule, HexToColor(darkColorHtmlHex), HexToColor(lightColorHtmlHex));
        }

        /// <summary>
        /// Converts HTML hex code to a Unity Color class
        /// </summary>
        /// <param name="hexColor">MS HTML hex color code in format 0x00aaff (no alpha value) or 00aaff or 80aaff80 (alpha value)</param>
        /// <returns></returns>
        public static Color HexToColor(string hexColor) {
            // "0x" and "#" prefixes are stripped, so "#00aaff", "0x00aaff" and "00aaff" give the
            // same colour.
            hexColor = hexColor.Replace("0x", "").Replace("#", "").Trim();
            byte a = 255;
            // Fewer than six remaining characters make Substring throw, and non-hex digits make
            // Parse throw; e.g. "00aaff" gives r 0, g 170, b 255.
            byte r = byte.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            // Only an eight-character string sets alpha; any other length keeps 255 and ignores
            // characters after the sixth.
            if (hexColor.Length == 8) {
                a = byte.Parse(hexColor.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            }

            // Color32 bytes convert to Color's 0 to 1 floats, so 170 becomes about 0.667.
            return new Color32(r, g, b, a);
        }

        /// <summary>
        /// Returns a texture with custom color pixels.
        /// </summary>
        /// <param name="pixelsPerModule">Size of 1 qr code module in pixels.</param>
        /// <param name="darkColor">Color to use for dark modules</param>
        /// <param name="lightColor">Color to use for light modules</param>
        /// <returns>Unity texture.</returns>
        public Texture2D GetGraphic(int pixelsPerModule, Color darkColor, Color lightColor) {
            // Texture edge length in pixels, e.g. 25 modules at 10 pixels each gives 250.
            int size = QrCodeData.ModuleMatrix.Count * pixelsPerModule;

            Texture2D texture = new Texture2D(size, size, TextureFormat.ARGB32, false);
            Color[] dark = GetBrush(pixelsPerModule, pixelsPerModule, darkColor);
            Color[] light = GetBrush(pixelsPerModule, pixelsPerModule, lightColor);

            for (int xx = 0; xx < size; xx += pixelsPerModule) {
                for (int yy = 0; yy < size; yy += pixelsPerModule) {
                    // Maps the pixel offset back to a module index: (yy + ppm) / ppm - 1 equals yy
                    // / ppm, e.g. yy 30 with ppm 10 reads row 3.
                    if (QrCodeData.ModuleMatrix[(int)((yy + pixelsPerModule) / pixelsPerModule) - 1][(int)((xx + pixelsPerModule) / pixelsPerModule) - 1]) {
                        // Writes a whole module as one block; the brush length must equal
                        // pixelsPerModule squared for SetPixels to accept it.
                        texture.SetPixels(xx, yy, pixelsPerModule, pixelsPerModule, dark);
                    } else {
                        texture.SetPixels(xx, yy, pixelsPerModule, pixelsPerModule, light);
                    }
                }
            }

            // Uploads the SetPixels changes; without it the texture keeps showing its previous
            // contents.
            texture.Apply();
            return texture;
        }

        /// <summary>
        /// This is to have replacement methods for .NET 3.5 in order to keep supporting this old unsupported framework.
        /// </summary>
        internal Color[] GetBrush(int sizeX, int sizeY, Color defaultColor) {
            var num1 = sizeX * sizeY;
            var lst = new List<Color>(num1);
            for (int index = 0; index < num1; ++index)
                lst.Add(defaultColor);
            return lst.ToArray();
        }
    }
}
