/*
 * List type for certificate entries, used as the bundle's Certificates member.
 */
using System.Collections.Generic;

namespace CALREFEN.Referencing.Certificates.Data.v1
{
    public class CertificateDataCollection : List<CertificateData>
    {
    }
}
