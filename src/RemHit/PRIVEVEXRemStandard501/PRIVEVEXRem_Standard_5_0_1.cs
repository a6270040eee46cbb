namespace Privevex.Noah.ActionConverters.RemHit.PRIVEVEXRemStandard501
{


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum MeasurementIdentification
    {

        /// <remarks/>
        Undefined,
 
        /// <remarks/>
        Audiometry,

        /// <remarks/>
        UnaidedResponse,
  
        /// <remarks/>
        OccludedResponse,
 
        /// <remarks/>
        InsertionResponseCompensated,

        /// <remarks/>
        AidedResponse,
   
        /// <remarks/>
        InputOutput,
 
        /// <remarks/>
        MPOmeasurement,

        /// <remarks/>
        HarmonicDistortion,
   
        /// <remarks/>
        OcclusionEffect,
 
        /// <remarks/>
        RealEarToCouplerDifference,

        /// <remarks/>
        XSPL90,
 
        /// <remarks/>
        FrequencyResponse,

        /// <remarks/>
        InsertionResponseUncompensated,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum FittingRule
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        POGO,

        /// <remarks/>
        POGOII,

        /// <remarks/>
        NAL,

        /// <remarks/>
        NALProf,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("NAL-NL1")]
        NALNL1,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("NAL-NL2")]
        NALNL2,

        /// <remarks/>
        Berger,

        /// <remarks/>
        HalfGain,

        /// <remarks/>
        ThirdGain,

        /// <remarks/>
        DSL,

        /// <remarks/>
        DSLv5,

        /// <remarks/>
        DSLv42,

        /// <remarks/>
        LIBBY,

        /// <remarks/>
        Byrne,

        /// <remarks/>
        CoxMSU,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum HearingInstrumentType
    {

        /// <remarks/>
        Unknown,

        /// <remarks/>
        BTE,

        /// <remarks/>
        BTEMini,

        /// <remarks/>
        ThinTubeOpen,

        /// <remarks/>
        RIC,

        /// <remarks/>
        RICMini,

        /// <remarks/>
        ITC,

        /// <remarks/>
        MC,

        /// <remarks/>
        CIC,

        /// <remarks/>
        IIC,

        /// <remarks/>
        FullShell,

        /// <remarks/>
        HalfShell,

        /// <remarks/>
        BodyWorn,

        /// <remarks/>
        BoneAnchored,

        /// <remarks/>
        SpectacleAir,

        /// <remarks/>
        SpectacleBone,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum SignalOutputType
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        InternalBox,

        /// <remarks/>
        ExternalBox,

        /// <remarks/>
        FreeField,

        /// <remarks/>
        InternalBoxCoil,

        /// <remarks/>
        ExternalBoxCoil,

        /// <remarks/>
        FreeFieldInductionCoil,

        /// <remarks/>
        AirConduction,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum SignalType
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        Tone,

        /// <remarks/>
        Warble,

        /// <remarks/>
        NarrNoise,

        /// <remarks/>
        TwoTone,

        /// <remarks/>
        WhiteNoise,

        /// <remarks/>
        PinkNoise,

        /// <remarks/>
        RainbowPassage,

        /// <remarks/>
        SpeechNoise,

        /// <remarks/>
        SpeechLike,

        /// <remarks/>
        LoudSpeech,

        /// <remarks/>
        OwnVoice,

        /// <remarks/>
        Icra2pb1f1mn,

        /// <remarks/>
        Icra3bsmnfn,

        /// <remarks/>
        Icra3bsmnmn,

        /// <remarks/>
        Icra6pbl,

        /// <remarks/>
        Icra6pbn,

        /// <remarks/>
        Icra6pbr,

        /// <remarks/>
        IcraUrgnml,

        /// <remarks/>
        IcraUrgnmn,

        /// <remarks/>
        IcraUrgnmr,

        /// <remarks/>
        SpeechNoiseILTASS,

        /// <remarks/>
        Aurins,

        /// <remarks/>
        ISTS,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("ISTS-MPO")]
        ISTSMPO,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum MeasurementMode
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        Sweep,

        /// <remarks/>
        FastFourierTransform,

        /// <remarks/>
        TimeMeasurement,

        /// <remarks/>
        Battery,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum CouplerType
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        RealEar,

        /// <remarks/>
        Coupler711,

        /// <remarks/>
        Coupler2cc,

        /// <remarks/>
        Coupler04cc,

        /// <remarks/>
        FreiburgerConicalCoupler,

        /// <remarks/>
        FreiburgerConicalChildrenCoupler,

        /// <remarks/>
        EarSimulator,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum CouplerAdapter
    {

        /// <remarks/>
        HA1,

        /// <remarks/>
        HA2,

        /// <remarks/>
        BodyAdapter,

        /// <remarks/>
        Other,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum TransducerType
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        None,

        /// <remarks/>
        Adapter,

        /// <remarks/>
        Speaker,

        /// <remarks/>
        HearingAid,

        /// <remarks/>
        RemProbe,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum RECDOrigin
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        Inserts,

        /// <remarks/>
        Speaker,

        /// <remarks/>
        HIGenerator,

        /// <remarks/>
        ManuallyEntered,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum EarPiece
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        None,

        /// <remarks/>
        Insert,

        /// <remarks/>
        CostumEarMould,

        /// <remarks/>
        OccludedEarMould,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum MeasurementResolution
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        OneThirdOctave,

        /// <remarks/>
        OneSixthOctave,

        /// <remarks/>
        OneTwelfthOctave,

        /// <remarks/>
        OneTwentyFourthOctave,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum UnaidedOrigin
    {

        /// <remarks/>
        Undefined,

        /// <remarks/>
        Measured,

        /// <remarks/>
        PredictedDSL4,

        /// <remarks/>
        PredictedDSL5,

        /// <remarks/>
        PredictedNalNl1,

        /// <remarks/>
        PredictedNalNl2,

        /// <remarks/>
        ManualEntered,

        /// <remarks/>
        KEMAR,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.privevex.com/Measurement/RealEar/501")]
    public enum ReferenceMicrophonePosition
    {

        /// <remarks/>
        Unknown,

        /// <remarks/>
        Head,

        /// <remarks/>
        FreeField,
    }
}
