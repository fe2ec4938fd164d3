namespace CALREFEN.Driver.Constants
{
    using System.ComponentModel;

    /// <summary>
    /// Specific Corona Plus types
    /// </summary>
    public enum CoronaPlusType : uint
    {
        /// <summary>
        /// NOT a corona plus device
        /// </summary>
        [Description("Not a Corona Plus")]
        NOT_CORONA = 0,
        /// <summary>
        /// Corona Plus with 45NIR; lamp 1.7 W and short lamp cover with glass window
        /// </summary>
        [Description("45 NIR")]
        C_45NIR17 = 1,
        /// <summary>
        /// Corona Plus with 45NIR; lamp 2.2 W, and short lamp cover with glass window
        /// </summary>
        [Description("45 NIR 2,2")]
        C_45NIR22 = 2,
        /// <summary>
        /// Corona Plus with 45VIS
        /// </summary>
        [Description("45 VIS")]
        C_45VIS = 3,
        /// <summary>
        /// Remote Corona Plus with 45VIS
        /// </summary>
        [Description("Remote VIS SB A")]
        C_REMOTE_VIS = 4,
        /// <summary>
        /// Corona Plus with 45NIR 2,2 Valneza R
        /// </summary>
        [Description("45 NIR 2,2 Valneza R")]
        C_45NIR22_VALNEZA_R = 5,
        /// <summary>
        /// Corona Plus with 45NIR 2,2 Valneza
        /// </summary>
        [Description("45 NIR 2,2 Valneza")]
        C_45NIR22_VALNEZA = 6,
        /// <summary>
        /// Corona Plus with SPOTNIR 2,2
        /// </summary>
        [Description("SPOT NIR 2,2")]
        C_SPOTNIR22 = 7,
        /// <summary>
        /// Corona Plus with 45NIR GMP
        /// </summary>
        [Description("45 NIR GMP")]
        C_45NIR_GMP = 8,
        /// <summary>
        /// Corona Plus with remote PMC-NIR GMP
        /// </summary>
        [Description("Remote NIR GMP")]
        C_REMOTE_NIR_GMP = 9,
        /// <summary>
        /// Corona Plus with DVIS
        /// </summary>
        [Description("D VIS")]
        C_DVIS = 10,
        /// <summary>
        /// Remote Corona Plus with D-VIS
        /// </summary>
        [Description("Remote VIS DB A")]
        C_REMOTE_VIS_DB = 11,
        /// <summary>
        /// Corona Plus with SPOTNIR 1.7
        /// </summary>
        [Description("SPOT NIR")]
        C_SPOTNIR17 = 12,
        /// <summary>
        /// Remote Corona Plus with SB VIS-NIR
        /// </summary>
        [Description("Remote VIS-NIR SB")]
        C_REMOTE_VISNIR_SB = 13,
        /// <summary>
        /// Remote Corona Plus with DB VIS-NIR
        /// </summary>
        [Description("Remote VIS-NIR DB")]
        C_REMOTE_VISNIR_DB = 14,
        /// <summary>
        /// Remote Corona Plus with TF VIS-NIR
        /// </summary>
        [Description("Remote VIS-NIR TF")]
        C_REMOTE_VISNIR_TF = 15,
        /// <summary>
        /// Remote Corona Plus with SB VIS
        /// </summary>
        [Description("Remote VIS SB")]
        C_REMOTE_VIS_SB_2 = 16,
        /// <summary>
        /// Remote Corona Plus with DB VIS
        /// </summary>
        [Description("Remote VIS DB")]
        C_REMOTE_VIS_DB_2 = 17,
        /// <summary>
        /// Remote Corona Plus with SB NIR 2.2W
        /// </summary>
        [Description("Remote NIR 2,2 SB")]
        C_REMOTE_NIR22_SB = 18,
        /// <summary>
        /// Remote Corona Plus with DB NIR 2.2W
        /// </summary>
        [Description("Remote NIR 2,2 DB")]
        C_REMOTE_NIR22_DB = 19,
        /// <summary>
        /// Remote Corona Plus with SB VIS-NIR 2.2W
        /// </summary>
        [Description("Remote VIS-NIR 2,2 SB")]
        C_REMOTE_VISNIR22_SB = 20,
        /// <summary>
        /// Remote Corona Plus with DB VIS-NIR 2.2W
        /// </summary>
        [Description("Remote VIS-NIR 2,2 DB")]
        C_REMOTE_VISNIR22_DB = 21,
        /// <summary>
        /// Remote Corona Plus with TF VIS
        /// </summary>
        [Description("Remote VIS TF")]
        C_REMOTE_VIS_TF = 22,
        /// <summary>
        /// Remote Corona Plus with unknown type
        /// </summary>
        [Description("Unknown Corona type")]
        CORONA_UNKNOWN = 23,

        // Corona Plus types of the MCS600 devices and modules.
        Spot_Reflection26_Remote_VIS_SB_ID = 24,
        ReflectionRemoteVisNirSingleBeamBasexx = 25,
        ReflectionRemoteVisNirDoubleBeamBasexx = 26,
        ReflectionRemoteNir2_2SBId = 27,
        ReflectionRemoteNir2_2DBId = 28,
        ReflectionRemoteVisNir2_2SBId = 29,
        ReflectionRemoteVisNir2_2DBId = 30,
        PelbeVelVisNirTriple = 31,
        Reflection45Nir1_9 = 32,
        ReflectionRemoteNir2_2SB = 33,
        Spot_Reflection26_Remote_NIR2_2_SB_ID = 34,
        Spot_Reflection26_Remote_NIR2_2_SB_ID_45R = 35,
        ReflectionRemoteVisSingleBeam = 36,
        ReflectionRemoteVisDoubleBeam = 37,
        ReflectionRemoteVisSingleBeamBasexx = 38,
        ReflectionRemoteVisDoubleBeamBasexx = 39,
        Spot_Reflection26_Remote_VIS_SB_ID_45R = 40,
        Schmidt = 41,
        CORONA_PLUS_DW_UV_VIS_STD = 42,
        CORONA_PLUS_DW_VIS_STD = 43,
        CORONA_PLUS_DW_VIS_NIR_STD = 44,
        CORONA_PLUS_DW_NIR = 45,
        CORONA_PLUS_UV_VIS_1 = 46,
        CORONA_PLUS_UV_VIS_2 = 47,
        CORONA_PLUS_RAD_VIS = 48,
        CORONA_PLUS_LUM_VIS = 49,
        CORONA_PLUS_QE_ATOP = 50,

        // Names the MCS600 devices use for the types above.
        [Description("Unknown Corona type")]
        teCoronaPlus_Unknown = CORONA_UNKNOWN,
        [Description("Not a Corona Plus")]
        NotAvailable = NOT_CORONA
    }
}
