/*
 * Lamp kinds used to pick a certificate; Undefined is -1, outside the numbered kinds.
 */
namespace CALREFEN.Referencing.Certificates.Data.v2;

public enum LampType
{

    Undefined = -1,
    Blv = 0,
    DrFischer = 1

}
