/*
 * Maps leak and pressure units to the device's unit codes, each a multiple of 1000, and gives each
 * member its display text in a Description attribute, read by reflection. The type is uint rather
 * than UInt16 because 76000 and 77000 exceed 65535; such codes need two 16-bit registers, like the
 * low and high unit parts of the last result. A code with no member, for example 10000 or 16000 to
 * 42000, casts to an unnamed value with no Description.
 */
namespace Tool.TestCenter.AppController.Composable.Ateq;

//0: cm³/s 1000: cm³/min 2000: cm³/h 3000: mm³/h 
//4000: Calibrated Pascal 5000: Calibrated Pascal/second 
//6000: Pascal 7000: High resolution Pascal 
//8000: Pascal/second 9000: High resolution Pascal/second 
//11000: Bar 
//12000: Kilopascal 
//13000: PSI 
//14000: Millibar 
//15000: Megapascal 
//43000: D mode Pascal
//44000: Low resolution Pascal 45000: Low resolution Pascal/second 46000: Inch³/s 47000: Inch³/min 
//48000: Inch³/h 
//49000: Feet³/h 
//50000: Milliliter/s 
//51000: Milliliter/min 
//52000: Milliliter/h
//58000: USA cm³/s (same as cm³/s)
//59000: USA cm³/min (same as cm³/min)
//60000: USA cm³/h (same as cm³/h)
//76000: Feet³/s
//77000: Feet³/min

public enum AteqUnit : uint
{
    /// <summary>
    /// As the value 0, cm³/s is also default(AteqUnit), so an unset field of this type reads as
    /// cm³/s.
    /// </summary>
    [System.ComponentModel.Description("cm³/s")]
    CubicCentimeterPerSecond = 0,

    [System.ComponentModel.Description("cm³/min")]
    CubicCentimeterPerMinute = 1000,

    [System.ComponentModel.Description("cm³/h")]
    CubicCentimeterPerHour = 2000,

    [System.ComponentModel.Description("mm³/h")]
    CubicMillimeterPerHour = 3000,

    [System.ComponentModel.Description("Calibrated Pascal")]
    CalibratedPascal = 4000,

    [System.ComponentModel.Description("Calibrated Pascal/second")]
    CalibratedPascalPerSecond = 5000,

    [System.ComponentModel.Description("Pascal")]
    Pascal = 6000,

    [System.ComponentModel.Description("High resolution Pascal")]
    HighResolutionPascal = 7000,

    [System.ComponentModel.Description("Pascal/second")]
    PascalPerSecond = 8000,

    [System.ComponentModel.Description("High resolution Pascal/second")]
    HighResolutionPascalPerSecond = 9000,

    /// <summary>
    /// Bar to Megapascal (11000 to 15000) are plain pressure units; the per-second rates are among
    /// the Pascal codes 4000 to 9000 and 43000 to 45000.
    /// </summary>
    [System.ComponentModel.Description("Bar")]
    Bar = 11000,
    [System.ComponentModel.Description("Kilopascal")]
    Kilopascal = 12000,
    [System.ComponentModel.Description("PSI")]
    PSI = 13000,

    [System.ComponentModel.Description("Millibar")]
    Millibar = 14000,

    [System.ComponentModel.Description("Megapascal")]
    Megapascal = 15000,

    [System.ComponentModel.Description("D mode Pascal")]
    DModePascal = 43000,

    [System.ComponentModel.Description("Low resolution Pascal")]
    LowResolutionPascal = 44000,

    [System.ComponentModel.Description("Low resolution Pascal/second")]
    LowResolutionPascalPerSecond = 45000,

    [System.ComponentModel.Description("Inch³/s")]
    CubicInchPerSecond = 46000,

    [System.ComponentModel.Description("Inch³/min")]
    CubicInchPerMinute = 47000,

    [System.ComponentModel.Description("Inch³/h")]
    CubicIncPerHour = 48000,

    [System.ComponentModel.Description("Feet³/h")]
    CubicFeetPerHour = 49000,

    [System.ComponentModel.Description("Milliliter/s")]
    MilliliterPerSecond = 50000,

    [System.ComponentModel.Description("Milliliter/min")]
    MilliliterPerMinute = 51000,

    [System.ComponentModel.Description("Milliliter/h")]
    MilliliterPerHour = 52000,

    /// <summary>
    /// The USA cm³ units have their own codes, so comparing codes treats
    /// UsaCubicCentimeterPerSecond (58000) and CubicCentimeterPerSecond (0) as different even
    /// though their texts name the same unit.
    /// </summary>
    [System.ComponentModel.Description("USA cm³/s same as the cm³/s")]
    UsaCubicCentimeterPerSecond = 58000,

    [System.ComponentModel.Description("USA cm³/min same as the cm³/min")]
    UsaCubicCentimeterPerMinute = 59000,

    [System.ComponentModel.Description("USA cm³/h same as the cm³/h")]
    UsaCubicCentimeterPerHour = 60000,

    [System.ComponentModel.Description("Feet³/s")]
    CubicFeetPerSecond = 76000,

    [System.ComponentModel.Description("Feet³/min")]
    CubicFeetPerMinute = 77000
}
