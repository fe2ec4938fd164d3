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
        CORONA_UNKNOWN = 23
    }
}
