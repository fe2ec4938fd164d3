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
    }
}
