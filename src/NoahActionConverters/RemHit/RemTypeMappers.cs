/*
 * Translates identifier strings between a "500" vocabulary and a "502" vocabulary for measurement
 * identification, measurement mode, coupler type, output signal type, signal type, hearing
 * instrument type and fitting rule. Each category has a pair of static lookup tables, one per
 * direction. The 500-to-502 tables list every known 500 name, and map a name to null when it has
 * no 502 counterpart. The 502-to-500 tables hold only the non-null 502 names, so a null result
 * from the forward table never has a reverse entry. Where several 500 names share one 502 name,
 * the reverse table picks a single 500 name, so a round trip can return a different name than it
 * started with.
 */
using System.Collections.Generic;

namespace NoahActionConverters.RemHit
{
    /// <summary>
    /// Holds no instance state. Every table is a static field built once during type
    /// initialization, so a duplicate key added to any collection initializer throws at that point
    /// and makes every table in the class unusable, not just the edited one. Keys use the default
    /// string comparer and are case-sensitive.
    /// </summary>
    class RemTypeMappers
    {
        /// <summary>
        /// A key present with a null value means "known 500 measurement, no 502 equivalent", which
        /// differs from a missing key. The indexer returns null for the first and throws
        /// KeyNotFoundException for the second. TryGetValue returns true with a null value for the
        /// first and false for the second. Callers that need to tell unsupported from unknown must
        /// check for both outcomes.
        /// </summary>
        internal static Dictionary<string, string> MeasurementIdentification500To502 =
            new Dictionary<string, string>()
            {
                { "CAT_OPEN_EAR",
                    "OpenEarCatalogMeasurement" },
                { "CAT_ASTM",
                    "BTECatalogMeasurement" },
                { "CAT_BS4926",
                    null },
                { "CAT_FOREAR_SIMULATOR",
                    "ForearSimulatorCatalogMeasurement" },
                { "CAT_UCL",
                    "UclCatalogMeasurement" },
                { "CAT_POWER_SPL",
                    "PowerSplCatalogMeasurement" },
                { "CAT_GAGA",
                    "Ka98CatalogMeasurement" },
                { "CAT_REFLECTION_LEVEL",
                    "ReflectionLevelCatalogMeasurement" },
                { "CAT_INSERTION_GAIN",
                    "InsertionGainCatalogMeasurement" },
                { "CLICK_ABR_SIM",
                    "ClickBera" },
                { "ABC_MMN_SIM",
                    "AbrMismatchNegativity" },
                { "9306_REFLECTION",
                    null },
                { "WIDEBAND_ACOUSTIC_REFLECTANCE",
                    "WidebandReflectance" },
                { "1000HZ_TONE",
                    "Tone1000Hz" },
                { "9306_REFLECTION_MITML",
                    null },
                { "WIDEBAND_ACOUSTIC_REFLECTANCE_MULTIFREQ",
                    "WidebandReflectanceMultiFrequency" },
                { "9306_OTOREFLECTANCE",
                    null },
                { "9306_OTOREFLECTANCE_MITML",
                    null },
                { "LOW_FRE_OTOREFLECTANCE",
                    "LowFrequencyOtoreflectance" }
        };

        /// <summary>
        /// Exact inverse of the non-null entries of MeasurementIdentification500To502. Its 14 pairs
        /// are one-to-one, so a round trip returns the starting name. For example, "CAT_GAGA" goes
        /// to "Ka98CatalogMeasurement" and comes back as "CAT_GAGA". The 500 keys mapped to null,
        /// such as "CAT_BS4926" and the four "9306_" names, are absent here and can't be produced
        /// in the reverse direction.
        /// </summary>
        internal static Dictionary<string, string> MeasurementIdentification502To500 =
            new Dictionary<string, string>()
            {
                { "OpenEarCatalogMeasurement", "CAT_OPEN_EAR" },
                { "BTECatalogMeasurement", "CAT_ASTM" },
                { "ForearSimulatorCatalogMeasurement", "CAT_FOREAR_SIMULATOR" },
                { "UclCatalogMeasurement", "CAT_UCL" },
                { "PowerSplCatalogMeasurement", "CAT_POWER_SPL" },
                { "Ka98CatalogMeasurement", "CAT_GAGA" },
                { "ReflectionLevelCatalogMeasurement", "CAT_REFLECTION_LEVEL" },
                { "InsertionGainCatalogMeasurement", "CAT_INSERTION_GAIN" },
                { "ClickBera", "CLICK_ABR_SIM" },
                { "AbrMismatchNegativity", "ABC_MMN_SIM" },
                { "WidebandReflectance", "WIDEBAND_ACOUSTIC_REFLECTANCE" },
                { "Tone1000Hz", "1000HZ_TONE" },
                { "WidebandReflectanceMultiFrequency", "WIDEBAND_ACOUSTIC_REFLECTANCE_MULTIFREQ" },
                { "LowFrequencyOtoreflectance", "LOW_FRE_OTOREFLECTANCE" }
            };

        
        /// <summary>
        /// Ten 500 mode names, of which five have 502 counterparts. The names mapped to null,
        /// including "mmNone", stay as present keys so lookups of them don't throw. Some 502 mode
        /// names, such as "MODULATED_NOISE" and "FREQUENCY_SWEEP", also appear as 502 names in the
        /// signal type tables. These are separate dictionaries, so a value must be looked up in the
        /// table for its own category.
        /// </summary>
        internal static Dictionary<string, string> MeasurementMode500To502 =
            new Dictionary<string, string>()
            {
                { "mmModuledNoise",
                    "MODULATED_NOISE" },
                { "mmBinauralTest",
                    null },
                { "mmHwKw",
                    "HW_KW" },
                { "mmPedFlexPass",
                    null },
                { "mmSwKw",
                    "SW_KW" },
                { "mmUclTrend",
                    null },
                { "mmNone",
                    null },
                { "mmFrontPanel",
                    "FRONT_PANEL" },
                { "mmNoHandheldStart",
                    null },
                { "mmLoudnessBalance",
                    "LOUDNESS_BALANCE" }
       };

        /// <summary>
        /// Exact inverse of the five non-null entries in MeasurementMode500To502, so a mode
        /// converted forward and back returns unchanged. Any 502 mode name outside these five keys
        /// has no 500 form and throws if read with the indexer.
        /// </summary>
        internal static Dictionary<string, string> MeasurementMode502To500 =
            new Dictionary<string, string>()
            {
                { "MODULATED_NOISE",
                    "mmModuledNoise" },
                { "HW_KW",
                    "mmHwKw" },
                { "SW_KW",
                    "mmSwKw" },
                { "FRONT_PANEL",
                    "mmFrontPanel" },
                { "LOUDNESS_BALANCE",
                    "mmLoudnessBalance" }
        };

        /// <summary>
        /// Seven of the sixteen 500 coupler names have a 502 counterpart, and each 502 name here is
        /// used by only one 500 key. The remaining nine are present with null values, so they count
        /// as recognised couplers that can't be expressed in 502.
        /// </summary>
        internal static Dictionary<string, string> CouplerType500To502 =
            new Dictionary<string, string>()
            {
                { "CT_OPEN_EAR",
                    "OPEN_EAR" },
                { "CT_500_DAA",
                    null },
                { "CT_AEC101",
                    null },
                { "CT_ASTM_PEDIOMETRIC",
                    "ASTM_BTE" },
                { "CT_FORE_EAR_SIMULATOR",
                    "FOREARM" },
                { "CT_AMC100_0",
                    null },
                { "CT_FLEX_TIP_IME",
                    null },
                { "CT_MONAURAL_CUSTOMEAR",
                    "MONAURAL_CUSTOM_EAR" },
                { "CT_MOULDEAR_SIMULATOR",
                    "MEARIT_EAR" },
                { "CT_410_DAA",
                    null },
                { "CT_9604_DAA",
                    null },
                { "CT_BENCHMARK_DE",
                    "BENCHMARK_DOUBLE_EAR" },
                { "CT_PEDIOMETER_500",
                    "PEDIOMETER_OTOREFLECT" },
                { "CT_100_DR2",
                    null },
                { "CT_200_DAA",
                    null },
                { "CT_HA2_REFLECTION",
                    null }
            };

        /// <summary>
        /// Exact inverse of the seven non-null pairs in CouplerType500To502. For example,
        /// "MEARIT_EAR" returns "CT_MOULDEAR_SIMULATOR", which maps forward to "MEARIT_EAR" again.
        /// The trailing comma after the last pair is valid C# and adds no entry.
        /// </summary>
        internal static Dictionary<string, string> CouplerType502To500 =
            new Dictionary<string, string>()
            {
                { "OPEN_EAR",
                    "CT_OPEN_EAR" },
                { "ASTM_BTE",
                    "CT_ASTM_PEDIOMETRIC" },
                { "FOREARM",
                    "CT_FORE_EAR_SIMULATOR" },
                { "MONAURAL_CUSTOM_EAR",
                    "CT_MONAURAL_CUSTOMEAR" },
                { "MEARIT_EAR",
                    "CT_MOULDEAR_SIMULATOR" },
                { "BENCHMARK_DOUBLE_EAR",
                    "CT_BENCHMARK_DE" },
                { "PEDIOMETER_OTOREFLECT",
                    "CT_PEDIOMETER_500" },
            };


        /// <summary>
        /// Five of the fifteen 500 output signal names map to a 502 name, one-to-one. The rest are
        /// present with null values.
        /// </summary>
        internal static Dictionary<string, string> OutputSignalType500To502 =
            new Dictionary<string, string>()
            {
                { "OT_REFLECTION",
                    "REFLECTION" },
                { "OT_MULTI_TONE_H",
                    null },
                { "OT_SWEEP_CHIRP",
                    "SWEEP_CHIRP" },
                { "OT_FORWARD_PRESSURE_LEVEL",
                    null },
                { "OT_HEARING_THRESHOLD",
                    "HEARING_THRESHOLD" },
                { "OT_CABLE_LEAK",
                    null },
                { "OT_FREQUENCY_SWEEP",
                    "FREQUENCY_SWEEP" },
                { "OT_NOTCH_NOISE_QE",
                    null },
                { "OT_NOTCH_NOISE_AU",
                    null },
                { "OT_POWER",
                    null },
                { "OT_DSP_IQ_FITTED",
                    null },
                { "OT_DSP_FITTED",
                    null },
                { "OT_CHECKLIST_TONE",
                    "CHECKLIST_TONE" },
                { "OT_STC_MEASUREMENT",
                    null },
                { "OT_BURSTY_GAIN",
                    null }
            };

        /// <summary>
        /// Exact inverse of the five non-null entries in OutputSignalType500To502. Key order
        /// differs from the forward table, but lookup doesn't depend on insertion order.
        /// </summary>
        internal static Dictionary<string, string> OutputSignalType502To500 =
            new Dictionary<string, string>()
            {
                { "HEARING_THRESHOLD",
                    "OT_HEARING_THRESHOLD" },
                { "FREQUENCY_SWEEP",
                    "OT_FREQUENCY_SWEEP" },
                { "REFLECTION",
                    "OT_REFLECTION" },
                { "SWEEP_CHIRP",
                    "OT_SWEEP_CHIRP" },
                { "CHECKLIST_TONE",
                    "OT_CHECKLIST_TONE" }
            };


        /// <summary>
        /// Only "IT_MODULATED_NOISE" and "IT_FREQUENCY_SWEEP" of the 22 listed 500 signal names
        /// have 502 counterparts. Every notch-noise, chirp, sweep-variant and bursty-gain name maps
        /// to null. The variant names "IT_FREQUENCY_SWEEP_L", "_LH" and "_H" map to null rather
        /// than to "FREQUENCY_SWEEP".
        /// </summary>
        internal static Dictionary<string, string> SignalType500To502 =
            new Dictionary<string, string>()
            {
                { "IT_NOTCH_NOISE_QE",
                    null },
                { "IT_NOTCH_NOISE_AU",
                    null },
                { "IT_NOTCH_NOISE_BD",
                    null },
                { "IT_NOTCH_NOISE_FD",
                    null },
                { "IT_NOTCH_NOISE_FA",
                    null },
                { "IT_MODULATED_NOISE",
                    "MODULATED_NOISE" },
                { "IT_FREQUENCY_SWEEP",
                    "FREQUENCY_SWEEP" },
                { "IT_CHIRP_HIGH",
                    null },
                { "IT_SWEEP_NOTCH_NOISE_QE",
                    null },
                { "IT_SWEEP_NOTCH_NOISE_AU",
                    null },
                { "IT_SWEEP_NOTCH_NOISE_BD",
                    null },
                { "IT_SWEEP_NOTCH_NOISE_FD",
                    null },
                { "IT_SWEEP_NOTCH_NOISE_FA",
                    null },
                { "IT_SWEEP_MOD_NOISE",
                    null },
                { "IT_FREQUENCY_SWEEP_L",
                    null },
                { "IT_FREQUENCY_SWEEP_LH",
                    null },
                { "IT_FREQUENCY_SWEEP_H",
                    null },
                { "IT_BURSTY_GAIN",
                    null },
                { "IT_BURSTY_GAIN_SEG_1",
                    null },
                { "IT_BURSTY_GAIN_SEG_2",
                    null },
                { "IT_BURSTY_GAIN_SEG_3",
                    null },
                { "IT_BURSTY_GAIN_SEG_4",
                    null }
            };

        /// <summary>
        /// Exact inverse of the two non-null entries in SignalType500To502. Any other 502 signal
        /// name is not a key here.
        /// </summary>
        internal static Dictionary<string, string> SignalType502To500 =
            new Dictionary<string, string>()
        {
                { "FREQUENCY_SWEEP",
                    "IT_FREQUENCY_SWEEP" },
                { "MODULATED_NOISE",
                    "IT_MODULATED_NOISE" }
            };


        /// <summary>
        /// Many-to-one in places. "HI_TYPE_HAE" and "HI_TYPE_BTE_FS" both give "BTE".
        /// "HI_TYPE_ITC45_MC1" and "HI_TYPE_ITC" both give "ITC". Five names give "RITE":
        /// "HI_TYPE_SLIM", "HI_TYPE_MINI_EAR", "HI_TYPE_RITE", "HI_TYPE_RITE45_MC1" and
        /// "HI_TYPE_RITE_FS". Because of this, converting to 502 loses which of these 500 names was
        /// the source.
        /// </summary>
        internal static Dictionary<string, string> HearingInstrumentType500T502 =
            new Dictionary<string, string>()
        {
                { "HI_TYPE_HAE",
                    "BTE" },
                { "HI_TYPE_OE",
                    "OE" },
                { "HI_TYPE_ITE",
                    "ITE" },
                { "HI_TYPE_IAH3",
                    null },
                { "HI_TYPE_IAH23",
                    null },
                { "HI_TYPE_IAH",
                    null },
                { "HI_TYPE_ITC45_MC1",
                    "ITC" },
                { "HI_TYPE_SLIM",
                    "RITE" },
                { "HI_TYPE_MINI_EAR",
                    "RITE" },
                { "HI_TYPE_HC",
                    null },
                { "HI_TYPE_DEDICATED_CIC",
                    "CIC" },
                { "HI_TYPE_ITC_MC2",
                    null },
                { "HI_TYPE_ITC",
                    "ITC" },
                { "HI_TYPE_BTE_FS",
                    "BTE" },
                { "HI_TYPE_RITE",
                    "RITE" },
                { "HI_TYPE_RITE45_MC1",
                    "RITE" },
                { "HI_TYPE_RITE_FS",
                    "RITE" },
                { "HI_TYPE_IE",
                    null }
        };

        /// <summary>
        /// Picks one 500 name for each 502 instrument type, so round trips aren't always exact. For
        /// example, "HI_TYPE_HAE" goes forward to "BTE", which comes back as "HI_TYPE_BTE_FS".
        /// "HI_TYPE_SLIM" goes through "RITE" and comes back as "HI_TYPE_RITE". The six keys cover
        /// every non-null value of HearingInstrumentType500T502.
        /// </summary>
        internal static Dictionary<string, string> HearingInstrumentType502T500 =
            new Dictionary<string, string>()
        {
                { "ITE",
                    "HI_TYPE_ITE" },
                { "CIC",
                    "HI_TYPE_DEDICATED_CIC" },
                { "BTE",
                    "HI_TYPE_BTE_FS" },
                { "RITE",
                    "HI_TYPE_RITE" },
                { "ITC",
                    "HI_TYPE_ITC" },
                { "OE",
                    "HI_TYPE_OE" }
        };

        /// <summary>
        /// Every entry has a 502 value; none map to null, so any listed key converts. Several keys
        /// collapse onto one 502 rule. "FR_NAL_NL" and "FR_NAL_NL2" both give "NAL_NL2".
        /// "FR_DSL_NH_AU", "FR_DSL_NH_CH" and "FR_DSL_NH_QE" all give "DSL_NH_ADULT".
        /// "FR_DSL_MP_CH" shares "DSL_MP_QE" with "FR_DSL_MP_QE". Each "_PY" variant shares its
        /// "PEDS" result with the matching "_PE" key. "FR_NAL_NL_R" gives "NAL_NL2_R", not
        /// "NAL_NL2".
        /// </summary>
        internal static Dictionary<string, string> FittingRule500To502 =
            new Dictionary<string, string>()
        {
                { "FR_NAL_NL1",
                    "NAL_NL1" },
                { "FR_NAL_NL2",
                    "NAL_NL2" },
                { "FR_2_CC",
                    "CC2" },
                { "FR_DSL_NH_AU",
                    "DSL_NH_ADULT" },
                { "FR_DSL_CH_PE",
                    "DSL_CH_PEDS" },
                { "FR_DSL_CH_PY",
                    "DSL_CH_PEDS" },
                { "FR_DSL_MP_AU",
                    "DSL_MP_ADULT" },
                { "FR_DSL_NH_CH",
                    "DSL_NH_ADULT" },
                { "FR_DSL_MP_QE",
                    "DSL_MP_QE" },
                { "FR_NAL_NL",
                    "NAL_NL2" },
                { "FR_DSL_NH_QE",
                    "DSL_NH_ADULT" },
                { "FR_DSL_MP_CH",
                    "DSL_MP_QE" },
                { "FR_DSL_MP_PE",
                    "DSL_MP_PEDS" },
                { "FR_DSL_NH_PE",
                    "DSL_NH_PEDS" },
                { "FR_DSL_MP_PY",
                    "DSL_MP_PEDS" },
                { "FR_LIVE_SOUND",
                    "LIVE_SOUND" },
                { "FR_NAL_NL_R",
                    "NAL_NL2_R" },
                { "FR_DSL_NH_PY",
                    "DSL_NH_PEDS" },
                { "FR_FDTA",
                    "FDTA" },
                { "FR_DSL_CH_AU",
                    "DSL_CH_ADULT" },
                { "FR_FDTP",
                    "FDTP" }
        };

        /// <summary>
        /// Covers all 14 distinct 502 rules produced by FittingRule500To502, each mapped back to a
        /// single 500 name. Where several 500 keys share a 502 rule, the round trip lands on the
        /// name chosen here. For example, "FR_DSL_NH_QE" goes to "DSL_NH_ADULT" and returns as
        /// "FR_DSL_NH_AU". "FR_NAL_NL" goes to "NAL_NL2" and returns as "FR_NAL_NL2".
        /// "FR_DSL_CH_PY" goes to "DSL_CH_PEDS" and returns as "FR_DSL_CH_PE".
        /// </summary>
        internal static Dictionary<string, string> FittingRule502To500 =
            new Dictionary<string, string>()
        {
                { "NAL_NL1",
                    "FR_NAL_NL1" },
                { "NAL_NL2",
                    "FR_NAL_NL2" },
                { "NAL_NL2_R",
                    "FR_NAL_NL_R" },
                { "CC2",
                    "FR_2_CC" },
                { "DSL_CH_ADULT",
                    "FR_DSL_CH_AU" },
                { "DSL_CH_PEDS",
                    "FR_DSL_CH_PE" },
                { "DSL_MP_ADULT",
                    "FR_DSL_MP_AU" },
                { "DSL_MP_PEDS",
                    "FR_DSL_MP_PE" },
                { "DSL_MP_QE",
                    "FR_DSL_MP_QE" },
                { "DSL_NH_ADULT",
                    "FR_DSL_NH_AU" },
                { "DSL_NH_PEDS",
                    "FR_DSL_NH_PE" },
                { "LIVE_SOUND",
                    "FR_LIVE_SOUND" },
                { "FDTA",
                    "FR_FDTA" },
                { "FDTP",
                    "FR_FDTP" }
        };

    }
}
