/*
 * Names the quantities a calculation can produce: colour coordinates, colour differences,
 * statistics, glazing values and generic spectral results. Each member carries an EnumMember
 * attribute with no Value, so data contracts carry the member name, and a Description that gives a
 * short display label. Members up to Ae9050 are numbered implicitly from X as 0, so inserting one
 * before Ae9050 shifts the numbers of all that follow, while the generic results start at an
 * explicit 100 and keep their numbers. Labels repeat, for example "h" for both CIELab_h_star and
 * CIELuv_h, so a label alone does not identify a member.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace CALREFEN.Math.Calculation
{
    ///<summary>
    /// Type of calculation
    ///</summary>
    [DataContract]
    public enum CalculationType
    {
        #region None
        ///<summary>
        /// X
        ///</summary>
        [EnumMember]
        [Description("X")]
        X = 0,
        ///<summary>
        /// Y
        ///</summary>
        [EnumMember]
        [Description("Y")]
        Y,
        ///<summary>
        /// Z
        ///</summary>
        [EnumMember]
        [Description("Z")]
        Z,
        ///<summary>
        /// x
        ///</summary>
        [EnumMember]
        [Description("x")]
        x,
        ///<summary>
        /// y
        ///</summary>
        [EnumMember]
        [Description("y")]
        y,
        #endregion
        

        #region CIELab
        ///<summary>
        /// CIELab_L
        ///</summary>
        [EnumMember]
        [Description("L*")]
        CIELab_L_star,
        ///<summary>
        /// CIELab_a
        ///</summary>
        [EnumMember]
        [Description("a*")]
        CIELab_a_star,
        ///<summary>
        /// CIELab_b
        ///</summary>
        [EnumMember]
        [Description("b*")]
        CIELab_b_star,
        ///<summary>
        /// CIELab_h
        ///</summary>
        [EnumMember]
        [Description("h")]
        CIELab_h_star,
        ///<summary>
        /// CIELab_C
        ///</summary>
        [EnumMember]
        [Description("C")]
        CIELab_C_star,
        #endregion

        #region CIELuv
        ///<summary>
        /// CIELuv_L
        ///</summary>
        [EnumMember]
        [Description("L'")]
        CIELuv_L_star,
        ///<summary>
        /// CIELuv_u
        ///</summary>
        [EnumMember]
        [Description("u")]
        CIELuv_u,
        ///<summary>
        /// CIELuv_v
        ///</summary>
        [EnumMember]
        [Description("v")]
        CIELuv_v,
         ///<summary>
        /// CIELuv_u*
        ///</summary>
        [EnumMember]
        [Description("u*")]
        CIELuv_u_star,
        ///<summary>
        /// CIELuv_v*
        ///</summary>
        [EnumMember]
        [Description("v*")]
        CIELuv_v_star,
        ///<summary>
        /// CIELuv_h
        ///</summary>
        [EnumMember]
        [Description("h")]
        CIELuv_h,
        ///<summary>
        /// CIELuv_C
        ///</summary>
        [EnumMember]
        [Description("C")]
        CIELuv_C,
        ///<summary>
        /// CIELuv_S
        ///</summary>
        [EnumMember]
        [Description("S")]
        CIELuv_S,
        #endregion

        #region DIN99
        ///<summary>
        /// DIN99_L
        ///</summary>
        [EnumMember]
        [Description("L")]
        DIN99_L,
        ///<summary>
        /// DIN99_a
        ///</summary>
        [EnumMember]
        [Description("a")]
        DIN99_a,
        ///<summary>
        /// DIN99_b
        ///</summary>
        [EnumMember]
        [Description("b")]
        DIN99_b,
        ///<summary>
        /// DIN99_C
        ///</summary>
        [EnumMember]
        [Description("C")]
        DIN99_C,
        ///<summary>
        /// DIN99_h
        ///</summary>
        [EnumMember]
        [Description("h")]
        DIN99_h,
        #endregion

        #region Hunter
        ///<summary>
        /// Hunter_L
        ///</summary>
        [EnumMember]
        [Description("L")]
        Hunter_L,
        ///<summary>
        /// Hunter_a
        ///</summary>
        [EnumMember]
        [Description("a")]
        Hunter_a,
        ///<summary>
        /// Hunter_b
        ///</summary>
        [EnumMember]
        [Description("b")]
        Hunter_b,
        #endregion

        #region Index
        ///<summary>
        /// Whiteness Index
        ///</summary>
        [EnumMember]
        [Description("Wh")]
        WhiteIndex,
         ///<summary>
        /// Yellow Index
        ///</summary>
        [EnumMember]
        [Description("Ye")]
        YellowIndex,
       
        #endregion

        #region OLD VALUES

        ///<summary>
        /// XYZ z
        ///</summary>
        [EnumMember]
        [Description("z")]
        z,
        ///<summary>
        /// Rotordose
        ///</summary>
        [EnumMember]
        [Description("RT")]
        RT,
        #endregion

        #region dE
        ///<summary>
        /// dEa
        ///</summary>
        [EnumMember]
        [Description("dEa")]
        dEa,
        ///<summary>
        /// dEh
        ///</summary>
        [EnumMember]
        [Description("dEh")]
        dEh,
        ///<summary>
        /// dE9
        ///</summary>
        [EnumMember]
        [Description("dE9")]
        dE9,
        ///<summary>
        /// dEm
        ///</summary>
        [EnumMember]
        [Description("dEm")]
        dEm,
        ///<summary>
        /// dEc
        ///</summary>
        [EnumMember]
        [Description("dEc")]
        dEc,
        ///<summary>
        /// dEu
        ///</summary>
        [EnumMember]
        [Description("dEu")]
        dEu,
        #endregion

        #region Statistics Calculation
        ///<summary>
        /// Avg
        ///</summary>
        [EnumMember]
        [Description("Avg")]
        Avg,
        ///<summary>
        /// Min
        ///</summary>
        [EnumMember]
        [Description("Min")]
        Min,
        ///<summary>
        /// Max
        ///</summary>
        [EnumMember]
        [Description("Max")]
        Max,
        #endregion
        #region Scarlet
        /// <summary>
        /// Counting from X as 0, Max is 38, so NagyResistance takes 39 and NagyDistance takes 40.
        /// </summary>
        [EnumMember]
        [Description("NAGY Resistance")]
        NagyResistance,
        [EnumMember]
        [Description("NAGY Distance")]
        NagyDistance,
        [EnumMember]
        [Description("SCOUT")]
        Scout,
        /// <summary>
        /// Tv is 42 and Rv is 43; their labels are full words rather than the short symbols the
        /// colour members use.
        /// </summary>
        [EnumMember]
        [Description("Light Transmittance")]
        Tv,
        [EnumMember]
        [Description("Light Reflectance")]
        Rv,
        /// <summary>
        /// The solar, UV and absorbance values come in pairs by standard, DIN EN 410 first: Te410
        /// is 44 and Te9050 is 45, on through Ae410 at 50 and Ae9050 at 51.
        /// </summary>
        [EnumMember]
        [Description("Solar Direct Transmittance (DIN EN 410)")]
        Te410,
        [EnumMember]
        [Description("Solar Direct Transmittance (ISO 9050)")]
        Te9050,
        /// <summary>
        /// Re410 is 46; the two standards are told apart only by the member suffix and the text in
        /// parentheses in the label.
        /// </summary>
        [EnumMember]
        [Description("Solar Direct Reflectance (DIN EN 410)")]
        Re410,
        [EnumMember]
        [Description("Solar Direct Reflectance (ISO 9050)")]
        Re9050,
        [EnumMember]
        [Description("UV Transmittance (DIN EN 410)")]
        Tuv410,
        [EnumMember]
        [Description("UV Transmittance (ISO 9050)")]
        Tuv9050,
        /// <summary>
        /// Ae9050 at 51 is the last implicitly numbered member, which leaves 52 to 99 free below
        /// Abs at 100.
        /// </summary>
        [EnumMember]
        [Description("Solar Direct Absorbance (DIN EN 410)")]
        Ae410,
        [EnumMember]
        [Description("Solar Direct Absorbance (ISO 9050)")]
        Ae9050,
        #endregion

    

        #region GenericResult
        /// <summary>
        /// Abs is set explicitly to 100, so this block's values do not depend on how many members
        /// come before it; an implicit member that reached 100 would share Abs's number.
        /// </summary>
        [EnumMember]
        [Description("Absorbance")]
        Abs = 100,

        /// <summary>
        /// Transmission and Reflection are 101 and 102, and their labels include a percent sign for
        /// display.
        /// </summary>
        [EnumMember]
        [Description("Transmission %")]
        Transmission = 101,

        [EnumMember]
        [Description("Reflection %")]
        Reflection = 102,

        /// <summary>
        /// Log1R at 103 is labelled Log(1/R), the logarithm of the inverse reflectance.
        /// </summary>
        [EnumMember]
        [Description("Log(1/R)")]
        Log1R = 103,

        [EnumMember]
        [Description("Energy")]
        Energy = 104,

        /// <summary>
        /// Prediction at 105 is the highest generic result number below Unknown.
        /// </summary>
        [EnumMember]
        [Description("Prediction")]
        Prediction = 105,

        /// <summary>
        /// Unknown is byte.MaxValue, 255, the highest member; the None alias below also equals 255
        /// but has no EnumMember, so it is not a separate contract member.
        /// </summary>
        [EnumMember]
        [Description("UNKNOWN")]
        Unknown = byte.MaxValue,

        // No calculation type chosen.
        [Description("UNKNOWN")]
        None = Unknown
        #endregion
    }
}
