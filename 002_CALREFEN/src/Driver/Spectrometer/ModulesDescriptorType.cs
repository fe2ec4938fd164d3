namespace CALREFEN.Driver.Spectrometer
{
    /// <summary>
    /// Values run from 0 to 11. The two Old variants sit at 10 and 11, after the triple-beam types.
    /// </summary>
    public enum ModulesDescriptorType
    {
        VisSingleBeam               = 0,
        VisNirSingleBeam            = 1,
        VisDoubleBeam               = 2,
        VisNirDoubleBeam            = 3,
        NirSingleBeam               = 4,
        NirDoubleBeam               = 5,
        UnspecifiedSingleBeam       = 6,
        UnspecifiedDoubleBeam       = 7,
        VisTripleBeam               = 8,
        VisNirTripleBeam            = 9,
        OldVisSingleBeam            = 10,
        OldVisDoubleBeam            = 11,
        MultiChannel                = 12,
        Unspecified                 = 13,
        // Module layouts of the MCS600 devices; a device name that is plainly one of the layouts below
        // (single beam VIS, 6xx double beam, wide range, two Garmerio VIS modules) takes its value.
        ARMOR                       = 14,
        CoronaPlusRemoteVISDoubleBeamA = 15,
        DBRemoteVIS                 = 16,
        SBRemoteVIS                 = VisOnly,
        Spot                        = 18,
        DBVisNIR                    = 19,
        SBVisNIR                    = 20,
        GarmerioPelbeVelOptoVisNir119 = 21,
        GarmerioPelbeVelSingleBeamVisNir119 = 22,
        GarmerioPelbeVelSingleBeamNir118 = 23,
        GarmerioDualVIS             = GarmerioVis2BeamRackSlot1,
        Mcs6xxSingleBeamWideRange   = WideRange,
        Mcs6xxDoubleBeam            = VisNirOf600DB,
        Mcs6xxSingleBeam            = VisOnly,
        WideBypassSVSTransmission   = 28,
        GarmerioReferenceVIS        = 29,
        ReferenceVIS                = 30,
        GarmerioSampleVIS           = GarmerioVis2BeamRackSlot0,
        SampleVIS                   = VisOnly,
        // The MCS600 module layouts are the layouts above under their own names: each fills the modules that layout reads.
        VisOnly                     = VisSingleBeam,
        GarmerioVis2BeamRackSlot0   = OldVisSingleBeam,
        NirOnly                     = NirSingleBeam,
        VisOnlySlotInverted         = UnspecifiedSingleBeam,
        WideRange                   = VisNirSingleBeam,
        VisNirOf600DB               = VisDoubleBeam,
        Zinc                        = VisTripleBeam,
        GarmerioVis2BeamRackSlot1   = OldVisDoubleBeam,
        VisOnlyInvertSlotWithInternalMaxRef = NirDoubleBeam,
        NirOnlyInvertSlotWithInternalMaxRef = UnspecifiedDoubleBeam,
        VisOnlyTB                   = VisNirDoubleBeam,
    }
}
