/*
 * Derives the file names used to store a product: the product's Guid, then an extension that
 * depends on whether the product is encrypted.
 */
using CALREFEN.Common.Repository;

namespace CALREFEN.Toolkit.Product
{
    internal static class XmlProductRepositoryProductDescriptionExtensions
    {
        public static string Filename(this IProductDescription m)
        {
            // The "N" format gives 32 hex digits with no hyphens. Encrypted products use ".opdc",
            // and other products use ".opdx".
            return
                m.ProductID.ToString("N") +
                (!m.IsEncrypted
                     ? ".opdx"
                     : ".opdc");
        }

        public static string ResultGraphFilename(this IProductDescription m)
        {
            return m.ProductID.ToString("N") + ".rgdx";
        }
    }
}
