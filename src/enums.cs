/*
 * Defines short-backed codes for audiometric conditions and points, plus a frequency bit mask and
 * two data-type constants. Most short enums follow one layout: Unknown at 0, consecutive codes
 * from 1, User1 to User3 at 21 to 23, and Undefined at -32767, which matches
 * Definitions.notassignedS. Numbers between the last ordinary code and 21 have no name, so such
 * values read from stored data are not defined members. The System import supplies the Flags
 * attribute used on the tone-average mask.
 */
using System;

namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// Three codes can mean "no value": Unknown 0, NoAuxiliaryParameter 1 and Undefined -32767.
    /// Code testing for an absent parameter has to decide which of them count. BodyParts ends the
    /// ordinary codes at 12, leaving 13 to 20 unnamed.
    /// </summary>
    public enum TAUXParm : short {
        Unknown                    = 0,
        NoAuxiliaryParameter       = 1,
        MonoSyllabicWords          = 2,
        MultiSyllabicWords         = 3,
        DichoticWords              = 4,
        Freiburger                 = 5,
        Reim                       = 6,
        Numerals                   = 7,
        SpondaicWords              = 8,
        ConversationalSpeech       = 9,
        PhoneticallyBalanced       = 10,
        SentenceMaterial           = 11,
        BodyParts                  = 12,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767
    }
    /// <summary>
    /// As in the other enums, NoCondition (1) is a named choice, distinct from Unknown (0) and
    /// Undefined (-32767).
    /// </summary>
    public enum THICondition : short {
        Unknown                    = 0,
        NoCondition                = 1,
        UnAided                    = 2,
        Aided1                     = 3,
        Aided2                     = 4,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    public enum TPointStatus : short {
        Unknown                    = 0,
        Normal                     = 1,
        AlwaysResponse             = 2,
        NoResponse                 = 3,
        NotMeasurable              = 4,
        DidNotTest                 = 5,
        CouldNotTest               = 6,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    public enum TPresentType : short {
        Unknown                    = 0,
        NoPresentationType         = 1,
        Continuous                 = 2,
        PulsedPresentation         = 3,
        Alternating                = 4,
        AmplitudeModulated         = 5,
        StepwiseFrequencyModulated = 6,
        Impulse                    = 7,
        SiSiSignal                 = 8,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    /// <summary>
    /// Side is folded into the code. Left, right and binaural come in groups of three from 2, so
    /// (code - 2) % 3 gives 0, 1 or 2 for codes 2 to 13; FreeFieldRight 9 gives 7 % 3 = 1. This
    /// enum shares its name, but not its values, with the RemHit TSignalOutput, where 2 is
    /// ExternalBox.
    /// </summary>
    public enum TSignalOutput : short {
        Unknown                    = 0,
        NoSignalOutput             = 1,
        AirConductorLeft           = 2,
        AirConductorRight          = 3,
        AirConductorBinaural       = 4,
        BoneConductorLeft          = 5,
        BoneConductorRight         = 6,
        BoneConductorBinaural      = 7,
        FreeFieldLeft              = 8,
        FreeFieldRight             = 9,
        FreeFieldBinaural          = 10,
        InsertPhoneLeft            = 11,
        InsertPhoneRight           = 12,
        InsertPhoneBinaural        = 13,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    /// <summary>
    /// PureTone is 2 here but Tone is 1 in the RemHit TSignalType, so values crossing between the
    /// two need mapping by name.
    /// </summary>
    public enum TSignalType : short {
        Unknown                    = 0,
        NoSignalApplied            = 1,
        PureTone                   = 2,
        Warble                     = 3,
        NarrowBandNoise            = 4,
        SpeechNoise                = 5,
        WhiteNoise                 = 6,
        PinkNoise                  = 7,
        AuxiliarySignal            = 8,
        Microphone                 = 9,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    public enum TSpeechThresholdType : short {
        Unknown                    = 0,
        NotUsed                    = 1,
        SRT                        = 2,
        SDT                        = 3,
        SAT                        = 4,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    /// <summary>
    /// Each standard has a plain code followed by an _FFEQ variant one higher, from ISO389 at 2 to
    /// ANSIS36_FFEQ at 11. Plain codes are even and their variants odd.
    /// </summary>
    public enum TTransCalStand : short {
        Unknown                    = 0,
        NoTransducerCalibrationStandard = 1,
        ISO389                     = 2,
        ISO389_FFEQ                = 3,
        ISO7566                    = 4,
        ISO7566_FFEQ               = 5,
        ISO8798                    = 6,
        ISO8798_FFEQ               = 7,
        ISO226                     = 8,
        ISO226_FFEQ                = 9,
        ANSIS36                    = 10,
        ANSIS36_FFEQ               = 11,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    /// <summary>
    /// Transducer codes 1 to 10 are consecutive; 11 to 20 have no name.
    /// </summary>
    public enum TTransType : short {
        Unknown                    = 0,
        NoTransducerType           = 1,
        TDH39                      = 2,
        HDA200                     = 3,
        EARTONE3A                  = 4,
        DT48                       = 5,
        TDH49                      = 6,
        B71                        = 7,
        B72                        = 8,
        Beoton                     = 9,
        Holmberg                   = 10,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }
    /// <summary>
    /// Each frequency owns one bit, from _125 at 0x01 to _16000 at 0x1000, and User1 to User3 take
    /// the top three. A set of frequencies is an OR: _500 | _1000 | _2000 is 0x04 + 0x10 + 0x40 =
    /// 0x54 (84), and Unknown (0) means no bit set. User3 at 0x8000 needs the ushort base, and
    /// -32767 fits no ushort, so there is no Undefined member.
    /// </summary>
    [Flags]
    public enum TToneAvg : ushort {
        Unknown                    = 0,
        _125                       = 0x01,
        _250                       = 0x02,
        _500                       = 0x04,
        _750                       = 0x08,
        _1000                      = 0x10,
        _1500                      = 0x20,      
        _2000                      = 0x40,
        _3000                      = 0x80,      
        _4000                      = 0x100,
        _6000                      = 0x200,      
        _8000                      = 0x400,
        _12000                     = 0x800,      
        _16000                     = 0x1000,
        User1                      = 0x2000,      
        User2                      = 0x4000,
        User3                      = 0x8000      
    }
    /// <summary>
    /// HL to CSL take 2 to 5, after NodBWeighting at 1.
    /// </summary>
    public enum TdBWeighting : short {
        Unknown                    = 0,
        NodBWeighting              = 1,
        HL                         = 2,
        SPL                        = 3,
        ABS                        = 4,
        CSL                        = 5,
        User1                      = 21,
        User2                      = 22,
        User3                      = 23,
        Undefined                  = -32767

    }

    /// <summary>
    /// Unlike the other enums, this one has no Unknown, User or Undefined member. The four codes
    /// are consecutive from 129 to 132, so a range check of 129 to 132 accepts exactly these.
    /// </summary>
    public enum NoahDataType : short {
        DT_HEARINST_MAIN           = 129,
        DT_HEARINST_CSM            = 130,
        DT_HEARINST_FIT_MAIN       = 131,
        DT_HEARINST_FIT_CSM        = 132
    }
    /// <summary>
    /// BLOB at 100 is the only member, so any other stored value has no name here.
    /// </summary>
    public enum HearInstDataFormat : short {
        BLOB                       = 100
    }
}
