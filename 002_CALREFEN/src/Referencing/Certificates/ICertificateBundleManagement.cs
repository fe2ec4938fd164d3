/*
 * Declares internal access to a certificate bundle: reading its version, importing one, and
 * fetching a certificate by id and lamp type.
 */
using CALREFEN.Common.Data;
using CALREFEN.Referencing.Certificates.Data.v2;

namespace CALREFEN.Referencing.Certificates;

internal interface ICertificateBundleManagement
{
    string GetBundleVersion();
    void ImportBundle(NamedByteData bundleData);
    NamedByteData GetCertificate(string certificateId, LampType lampType);
}
