namespace CALREFEN.Referencing.Certificates.Data.v2
{
}
