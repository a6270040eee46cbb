/*
 * Repeats RemHit100's real-ear enums under another namespace, with the same names and the same
 * codes member for member. A value can therefore move between the two by casting to the enum of
 * the same name. They are still distinct types, so that cast must be written out.
 */
namespace Privevex.Noah.ActionConverters.RemHit.RemHit200
{
    /// <summary>
    /// InsertionResponseUncompensated is 50. Casting it to
    /// PRIVEVEXRemStandard500.MeasurementIdentification gives an unnamed value rather than that
    /// enum's member at 22, so it and Undefined need mapping by name.
    /// </summary>
    public enum TMeasurement : short
    {
        Audiometry = 1,
        TargetCurve = 2,
        UnaidedResponse = 3,
        OccludedResponse = 4,
        InsertionResponseCompensated = 5,
        AidedResponse = 6,
        InputOutput = 7,
        HarmonicDistortion = 8,
        OcclusionEffect = 9,
        RealEarToCouplerDifference = 10,
        XSPL90 = 11,
        FullOnGain = 12,
        FrequencyResponse = 13,
        BatteryCurrent = 14,
        IntermodulationDistortion = 15,
        EquivalentInputNoise = 16,
        AttackRecovery = 17,
        InductionCoil = 18,
        User1 = 19,
        User2 = 20,
        User3 = 21,
        InsertionResponseUncompensated = 50,
        Undefined = -32767
    };

    public enum TMeasMode : short
    {
        Sweep = 1,
        FastFourierTransform = 2,
        TimeMeasurement = 3,
        Battery = 4,
        User1 = 5,
        User2 = 6,
        User3 = 7,
        Undefined = -32767
    }

    /// <summary>
    /// Codes 12 to 99 have no name because User1 starts at 100, so Enum.IsDefined returns false for
    /// a stored 12.
    /// </summary>
    public enum TFittingRule : short
    {
        POGO = 1,
        POGOII = 2,
        NAL = 3,
        NALProf = 4,
        Berger = 5,
        HalfGain = 6,
        ThirdGain = 7,
        DSL = 8,
        LIBBY = 9,
        Byrne = 10,
        CoxMSU = 11,
        User1 = 100,
        User2 = 101,
        User3 = 102,
        User4 = 103,
        User5 = 104,
        User6 = 105,
        User7 = 106,
        User8 = 107,
        User9 = 108,
        User10 = 109,
        Undefined = -32767
    }

    public enum THIType : short
    {
        ITE = 1,
        BTE = 2,
        ITC = 3,
        MITC = 4,
        Body = 5,
        User1 = 6,
        User2 = 7,
        User3 = 8,
        User4 = 9,
        User5 = 10,
        Undefined = -32767
    }

    public enum TCouplerType : short
    {
        None = 1,
        RealEar = 2,
        Coupler711 = 3,
        Coupler2cc = 4,
        FreiburgerConicalCoupler = 5,
        FreiburgerConicalChildrenCoupler = 6,
        User1 = 7,
        User2 = 8,
        User3 = 9,
        Undefined = -32767
    }

    public enum TSignalOutput : short
    {
        InternalBox = 1,
        ExternalBox = 2,
        FreeField = 3,
        InternalBoxCoil = 4,
        ExternalBoxCoil = 5,
        FreeFieldInductionCoil = 6,
        AirConduction = 7,
        User1 = 8,
        User2 = 9,
        User3 = 10,
        Undefined = -32767
    }

    /// <summary>
    /// Tone is 1 here, while the top-level TSignalType puts NoSignalApplied at 1 and PureTone at 2.
    /// The two same-named enums therefore cannot be cast into each other.
    /// </summary>
    public enum TSignalType : short
    {
        Tone = 1,
        Warble = 2,
        NarrNoise = 3,
        TwoTone = 4,
        WhiteNoise = 5,
        PinkNoise = 6,
        SpeechNoise = 7,
        Patient = 8,
        User1 = 9,
        User2 = 10,
        User3 = 11,
        Undefined = -32767
    }

    public enum TBattType : short
    {
        None = 1,
        Mercury = 2,
        ZincAir = 3,
        OtherType = 4,
        User1 = 5,
        User2 = 6,
        User3 = 7,
        Undefined = -32767
    }

    /// <summary>
    /// Battery312 is 2 because None holds 1; the number is a code, not a size.
    /// </summary>
    public enum TBattPill : short
    {
        None = 1,
        Battery312 = 2,
        Battery13 = 3,
        Battery230 = 4,
        Battery675 = 5,
        User1 = 6,
        User2 = 7,
        User3 = 8,
        Undefined = -32767
    }
}
