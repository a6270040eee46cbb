/*
 * Holds one measurement condition and converts it to and from two binary layouts and an XML
 * element. The condition is made of paired stimulus and masking settings, two hearing instrument
 * conditions, a speech threshold type and four strings. SetDefaultValues puts every field at an
 * unset marker: Undefined for enums, -32767 for Int16 numbers and an empty string for text. Decode
 * and Encode carry all fields as 35 consecutive Int16 values followed by four strings, while
 * Decode100 and Encode100 carry only the first 34 Int16 values. The XML Encode first asks
 * HasDefaultValuesOnly whether anything is set, then writes numbers divided by fixed factors, and
 * the XML Decode passes those same factors back to getShortElement.
 */
using System;
using log4net;
using System.Xml;


namespace Privevex.Noah.ActionConverters
{
    /// <summary>
    /// The class has no state beyond the 39 private fields below. Six Decode and Encode members
    /// override NoahObjectsCommon, and each of them reads or writes the fields directly rather than
    /// going through the properties.
    /// </summary>
    public class TMeasCond : NoahObjectsCommon
    {
        /// <summary>
        /// Most settings come as a Stimulus and Masking pair of the same type. Both binary layouts
        /// store, encode and decode the two members of a pair next to each other, stimulus first.
        /// </summary>
        private TSignalType _StimulusSignalType;
        private TSignalType _MaskingSignalType;
        /// <summary>
        /// Int16 settings use -32767 as the unset marker, so zero is a real value. Any other
        /// number, negative ones included, counts as set in HasDefaultValuesOnly and is written by
        /// the XML Encode.
        /// </summary>
        private Int16 _StimulusWarbleModulation;
        private Int16 _MaskingWarbleModulation;
        private Int16 _StimulusWarbleModulationSize;
        private Int16 _MaskingWarbleModulationSize;
        /// <summary>
        /// Enum fields like this one use an Undefined member as their unset marker. In the binary
        /// layouts they are written as their numeric value cast to short and read back from that
        /// short through Utils.TryParseEnum.
        /// </summary>
        private TAUXParm _StimulusAuxiliary;
        private TAUXParm _MaskingAuxiliary;
        private TSignalOutput _StimulusSignalOutput;
        private TSignalOutput _MaskingSignalOutput;
        private TPresentType _StimulusPresentationType;
        private TPresentType _MaskingPresentationType;
        private Int16 _StimulusPulseModulation;
        private Int16 _MaskingPulseModulation;
        private Int16 _StimulusPulseCycle;
        private Int16 _MaskingPulseCycle;
        private Int16 _StimulusAmplitudeModulation;
        private Int16 _MaskingAmplitudeModulation;
        private Int16 _StimulusFrequencyModulation;
        private Int16 _MaskingFrequencyModulation;
        private Int16 _StimulusOnTime;
        private Int16 _MaskingOnTime;
        private Int16 _StimulusOffTime;
        private Int16 _MaskingOffTime;
        private Int16 _StimulusSiSiParameter;
        private Int16 _MaskingSiSiParameter;
        private TTransType _StimulusTransducerType;
        private TTransType _MaskingTransducerType;
        private TTransCalStand _StimulusTransducerCalibrationStandard;
        private TTransCalStand _MaskingTransducerCalibrationStandard;
        /// <summary>
        /// The dB weighting pair is the only enum pair that HasDefaultValuesOnly compares with !=
        /// instead of Utils.IsUndefined. The XML Encode always writes it, substituting
        /// NodBWeighting when the value is Undefined.
        /// </summary>
        private TdBWeighting _StimulusdBWeighting;
        private TdBWeighting _MaskingdBWeighting;
        /// <summary>
        /// The two hearing instrument conditions are not split into stimulus and masking, and they
        /// are the last fields that Encode100 and Decode100 carry.
        /// </summary>
        private THICondition _HearingInstrument_1_Condition;
        private THICondition _HearingInstrument_2_Condition;
        /// <summary>
        /// Handled by the full binary layout and the XML methods but not by Decode100 or Encode100,
        /// so those two leave it as it was.
        /// </summary>
        private TSpeechThresholdType _SpeechThresholdType;
        /// <summary>
        /// The four strings start as empty strings. The full binary layout passes 16 to the reader
        /// and writer for each of them, and Decode100 and Encode100 skip all four.
        /// </summary>
        private String _TransducerDescription;
        private String _HearingInstrumentDescription;
        private String _AuxiliaryParameterDescription;
        private String _WordListName;
    

        /// <summary>
        /// Properties are plain pass-throughs with no validation or range checks. Setting a field
        /// back to its unset marker (-32767, Undefined or an empty string) makes
        /// HasDefaultValuesOnly treat it as unset again.
        /// </summary>
        public TSignalType StimulusSignalType
        {
            set { _StimulusSignalType = value; }
            get { return _StimulusSignalType; }
        }

        public TSignalType MaskingSignalType
        {
            set { _MaskingSignalType = value; }
            get { return _MaskingSignalType; }
        }

        /// <summary>
        /// Written to XML as the raw integer, unlike the other numeric settings, which are all
        /// scaled.
        /// </summary>
        public Int16 StimulusWarbleModulation
        {
            set { _StimulusWarbleModulation = value; }
            get { return _StimulusWarbleModulation; }
        }

        public Int16 MaskingWarbleModulation
        {
            set { _MaskingWarbleModulation = value; }
            get { return _MaskingWarbleModulation; }
        }

        /// <summary>
        /// Stored in hundredths: the XML Encode divides by 100, so a stored 250 is written from
        /// 2.5.
        /// </summary>
        public Int16 StimulusWarbleModulationSize
        {
            set { _StimulusWarbleModulationSize = value; }
            get { return _StimulusWarbleModulationSize; }
        }

        public Int16 MaskingWarbleModulationSize
        {
            set { _MaskingWarbleModulationSize = value; }
            get { return _MaskingWarbleModulationSize; }
        }

        /// <summary>
        /// Written to XML only when it is not Undefined; in both binary layouts it travels as a
        /// short.
        /// </summary>
        public TAUXParm StimulusAuxiliary
        {
            set { _StimulusAuxiliary = value; }
            get { return _StimulusAuxiliary; }
        }

        public TAUXParm MaskingAuxiliary
        {
            set { _MaskingAuxiliary = value; }
            get { return _MaskingAuxiliary; }
        }

        /// <summary>
        /// Unlike most enum settings, an Undefined signal output still appears in XML, written as
        /// NoSignalOutput.
        /// </summary>
        public TSignalOutput StimulusSignalOutput
        {
            set { _StimulusSignalOutput = value; }
            get { return _StimulusSignalOutput; }
        }

        public TSignalOutput MaskingSignalOutput
        {
            set { _MaskingSignalOutput = value; }
            get { return _MaskingSignalOutput; }
        }

        /// <summary>
        /// Left out of the XML when Undefined but always carried by both binary layouts.
        /// </summary>
        public TPresentType StimulusPresentationType
        {
            set { _StimulusPresentationType = value; }
            get { return _StimulusPresentationType; }
        }

        public TPresentType MaskingPresentationType
        {
            set { _MaskingPresentationType = value; }
            get { return _MaskingPresentationType; }
        }

        /// <summary>
        /// Stored in tenths: the XML Encode divides by 10, so 15 is written from 1.5.
        /// </summary>
        public Int16 StimulusPulseModulation
        {
            set { _StimulusPulseModulation = value; }
            get { return _StimulusPulseModulation; }
        }

        public Int16 MaskingPulseModulation
        {
            set { _MaskingPulseModulation = value; }
            get { return _MaskingPulseModulation; }
        }

        /// <summary>
        /// Stored in hundredths, like the warble size: a stored 50 is written to XML from 0.5.
        /// </summary>
        public Int16 StimulusPulseCycle
        {
            set { _StimulusPulseCycle = value; }
            get { return _StimulusPulseCycle; }
        }

        public Int16 MaskingPulseCycle
        {
            set { _MaskingPulseCycle = value; }
            get { return _MaskingPulseCycle; }
        }

        /// <summary>
        /// Stored in tenths; a stored -5 is written from -0.5, because only -32767 is treated as
        /// unset.
        /// </summary>
        public Int16 StimulusAmplitudeModulation
        {
            set { _StimulusAmplitudeModulation = value; }
            get { return _StimulusAmplitudeModulation; }
        }

        public Int16 MaskingAmplitudeModulation
        {
            set { _MaskingAmplitudeModulation = value; }
            get { return _MaskingAmplitudeModulation; }
        }

        /// <summary>
        /// Stored in hundredths: the XML Encode divides by 100 and the XML Decode passes 100 back.
        /// </summary>
        public Int16 StimulusFrequencyModulation
        {
            set { _StimulusFrequencyModulation = value; }
            get { return _StimulusFrequencyModulation; }
        }

        public Int16 MaskingFrequencyModulation
        {
            set { _MaskingFrequencyModulation = value; }
            get { return _MaskingFrequencyModulation; }
        }

        /// <summary>
        /// Stored in thousandths: the XML Encode writes a stored 1500 from 1.5 and a stored 250
        /// from 0.25.
        /// </summary>
        public Int16 StimulusOnTime
        {
            set { _StimulusOnTime = value; }
            get { return _StimulusOnTime; }
        }

        public Int16 MaskingOnTime
        {
            set { _MaskingOnTime = value; }
            get { return _MaskingOnTime; }
        }

        /// <summary>
        /// Thousandths, like the on time: a stored 2000 is written to XML from 2.0.
        /// </summary>
        public Int16 StimulusOffTime
        {
            set { _StimulusOffTime = value; }
            get { return _StimulusOffTime; }
        }

        public Int16 MaskingOffTime
        {
            set { _MaskingOffTime = value; }
            get { return _MaskingOffTime; }
        }

        /// <summary>
        /// Stored in tenths: a stored 35 is written to XML from 3.5.
        /// </summary>
        public Int16 StimulusSiSiParameter
        {
            set { _StimulusSiSiParameter = value; }
            get { return _StimulusSiSiParameter; }
        }

        public Int16 MaskingSiSiParameter
        {
            set { _MaskingSiSiParameter = value; }
            get { return _MaskingSiSiParameter; }
        }

        /// <summary>
        /// Written to XML only when set, just before the unconditional TransducerDescription
        /// element.
        /// </summary>
        public TTransType StimulusTransducerType
        {
            set { _StimulusTransducerType = value; }
            get { return _StimulusTransducerType; }
        }

        public TTransType MaskingTransducerType
        {
            set { _MaskingTransducerType = value; }
            get { return _MaskingTransducerType; }
        }

        /// <summary>
        /// Written to XML only when set; in the binary layouts it follows the transducer type pair.
        /// </summary>
        public TTransCalStand StimulusTransducerCalibrationStandard
        {
            set { _StimulusTransducerCalibrationStandard = value; }
            get { return _StimulusTransducerCalibrationStandard; }
        }

        public TTransCalStand MaskingTransducerCalibrationStandard
        {
            set { _MaskingTransducerCalibrationStandard = value; }
            get { return _MaskingTransducerCalibrationStandard; }
        }

        public TdBWeighting StimulusdBWeighting
        {
            set { _StimulusdBWeighting = value; }
            get { return _StimulusdBWeighting; }
        }

        public TdBWeighting MaskingdBWeighting
        {
            set { _MaskingdBWeighting = value; }
            get { return _MaskingdBWeighting; }
        }

        /// <summary>
        /// Written to XML only when not Undefined. It is the second-to-last short in the Encode100
        /// layout, and its partner below is the last.
        /// </summary>
        public THICondition HearingInstrument_1_Condition
        {
            set { _HearingInstrument_1_Condition = value; }
            get { return _HearingInstrument_1_Condition; }
        }

        public THICondition HearingInstrument_2_Condition
        {
            set { _HearingInstrument_2_Condition = value; }
            get { return _HearingInstrument_2_Condition; }
        }

        /// <summary>
        /// Written to XML only when set, and stored in binary only by the full Decode and Encode,
        /// as the 35th short.
        /// </summary>
        public TSpeechThresholdType SpeechThresholdType
        {
            set { _SpeechThresholdType = value; }
            get { return _SpeechThresholdType; }
        }

        /// <summary>
        /// The 16 passed to the binary reader and writer applies to this string. The XML Encode
        /// writes this element even when the string is empty.
        /// </summary>
        public String TransducerDescription
        {
            set { _TransducerDescription = value; }
            get { return _TransducerDescription; }
        }

        public String HearingInstrumentDescription
        {
            set { _HearingInstrumentDescription = value; }
            get { return _HearingInstrumentDescription; }
        }

        public String AuxiliaryParameterDescription
        {
            set { _AuxiliaryParameterDescription = value; }
            get { return _AuxiliaryParameterDescription; }
        }

        /// <summary>
        /// Decoded from binary with true as the flag, like AuxiliaryParameterDescription, while the
        /// two descriptions before it pass false.
        /// </summary>
        public String WordListName
        {
            set { _WordListName = value; }
            get { return _WordListName; }
        }

        /// <summary>
        /// Puts every field into its unset state, and can also be called to clear an instance
        /// before reuse. HasDefaultValuesOnly checks exactly these markers. Any marker changed here
        /// must also be changed there, in the XML Encode's -32767 tests, and in the -32767 defaults
        /// given to getShortElement.
        /// </summary>
        public void SetDefaultValues()
        {
            _StimulusSignalType = TSignalType.Undefined;
            _MaskingSignalType = TSignalType.Undefined;
            // The marker for every numeric field is -32767, not Int16.MinValue (-32768).
            _StimulusWarbleModulation = -32767;
            _MaskingWarbleModulation = -32767;
            _StimulusWarbleModulationSize = -32767;
            _MaskingWarbleModulationSize = -32767;
            _StimulusAuxiliary = TAUXParm.Undefined;
            _MaskingAuxiliary = TAUXParm.Undefined;
            _StimulusSignalOutput = TSignalOutput.Undefined;
            _MaskingSignalOutput = TSignalOutput.Undefined;
            _StimulusPresentationType = TPresentType.Undefined;
            _MaskingPresentationType = TPresentType.Undefined;
            _StimulusPulseModulation = -32767;
            _MaskingPulseModulation = -32767;
            _StimulusPulseCycle = -32767;
            _MaskingPulseCycle = -32767;
            _StimulusAmplitudeModulation = -32767;
            _MaskingAmplitudeModulation = -32767;
            _StimulusFrequencyModulation = -32767;
            _MaskingFrequencyModulation = -32767;
            _StimulusOnTime = -32767;
            _MaskingOnTime = -32767;
            _StimulusOffTime = -32767;
            _MaskingOffTime = -32767;
            _StimulusSiSiParameter = -32767;
            _MaskingSiSiParameter = -32767;
            _StimulusTransducerType = TTransType.Undefined;
            _MaskingTransducerType = TTransType.Undefined;
            _StimulusTransducerCalibrationStandard = TTransCalStand.Undefined;
            _MaskingTransducerCalibrationStandard = TTransCalStand.Undefined;
            _StimulusdBWeighting = TdBWeighting.Undefined;
            _MaskingdBWeighting = TdBWeighting.Undefined;
            _HearingInstrument_1_Condition = THICondition.Undefined;
            _HearingInstrument_2_Condition = THICondition.Undefined;
            _SpeechThresholdType = TSpeechThresholdType.Undefined;
            // Empty strings rather than null, so the binary and XML encoders get a string object
            // for an untouched instance.
            _TransducerDescription = "";
            _HearingInstrumentDescription = "";
            _AuxiliaryParameterDescription = "";
            _WordListName = "";
        }

        /// <summary>
        /// Construction starts every field at the same unset markers that HasDefaultValuesOnly
        /// tests for.
        /// </summary>
        public TMeasCond()
        {
            SetDefaultValues();
        }

        /// <summary>
        /// Public entry point for copying; it only forwards to InternalAssign, which code in the
        /// same assembly can also call directly.
        /// </summary>
        public void Assign(TMeasCond src)
        {
            InternalAssign(src);
        }

        /// <summary>
        /// Copies all 39 fields from src, reading through its properties. Enums and Int16 values
        /// are copied by value, and strings end up referencing the same immutable instances, so
        /// later changes to either object don't affect the other. A null src throws
        /// NullReferenceException at the first property read, before any field is changed.
        /// </summary>
        internal void InternalAssign(TMeasCond src)
        {
            _StimulusSignalType = src.StimulusSignalType;
            _MaskingSignalType = src.MaskingSignalType;
            _StimulusWarbleModulation = src.StimulusWarbleModulation;
            _MaskingWarbleModulation = src.MaskingWarbleModulation;
            _StimulusWarbleModulationSize = src.StimulusWarbleModulationSize;
            _MaskingWarbleModulationSize = src.MaskingWarbleModulationSize;
            _StimulusAuxiliary = src.StimulusAuxiliary;
            _MaskingAuxiliary = src.MaskingAuxiliary;
            _StimulusSignalOutput = src.StimulusSignalOutput;
            _MaskingSignalOutput = src.MaskingSignalOutput;
            _StimulusPresentationType = src.StimulusPresentationType;
            _MaskingPresentationType = src.MaskingPresentationType;
            _StimulusPulseModulation = src.StimulusPulseModulation;
            _MaskingPulseModulation = src.MaskingPulseModulation;
            _StimulusPulseCycle = src.StimulusPulseCycle;
            _MaskingPulseCycle = src.MaskingPulseCycle;
            _StimulusAmplitudeModulation = src.StimulusAmplitudeModulation;
            _MaskingAmplitudeModulation = src.MaskingAmplitudeModulation;
            _StimulusFrequencyModulation = src.StimulusFrequencyModulation;
            _MaskingFrequencyModulation = src.MaskingFrequencyModulation;
            _StimulusOnTime = src.StimulusOnTime;
            _MaskingOnTime = src.MaskingOnTime;
            _StimulusOffTime = src.StimulusOffTime;
            _MaskingOffTime = src.MaskingOffTime;
            _StimulusSiSiParameter = src.StimulusSiSiParameter;
            _MaskingSiSiParameter = src.MaskingSiSiParameter;
            _StimulusTransducerType = src.StimulusTransducerType;
            _MaskingTransducerType = src.MaskingTransducerType;
            _StimulusTransducerCalibrationStandard = src.StimulusTransducerCalibrationStandard;
            _MaskingTransducerCalibrationStandard = src.MaskingTransducerCalibrationStandard;
            _StimulusdBWeighting = src.StimulusdBWeighting;
            _MaskingdBWeighting = src.MaskingdBWeighting;
            _HearingInstrument_1_Condition = src.HearingInstrument_1_Condition;
            _HearingInstrument_2_Condition = src.HearingInstrument_2_Condition;
            _SpeechThresholdType = src.SpeechThresholdType;
            _TransducerDescription = src.TransducerDescription;
            _HearingInstrumentDescription = src.HearingInstrumentDescription;
            _AuxiliaryParameterDescription = src.AuxiliaryParameterDescription;
            _WordListName = src.WordListName;
        }

        /// <summary>
        /// Returns false at the first set field it finds and true only when all 39 fields hold
        /// their unset markers. Numbers are compared with -32767, most enums go through
        /// Utils.IsUndefined, and the dB weighting pair is compared directly. Strings count as
        /// unset when they are null, empty or whitespace only, so a description of three spaces
        /// still leaves the object empty.
        /// </summary>
        public Boolean HasDefaultValuesOnly()
        {
            if (!Utils.IsUndefined<TSignalType>(_StimulusSignalType, TSignalType.Undefined)) return false;
            if (!Utils.IsUndefined<TSignalType>(_MaskingSignalType, TSignalType.Undefined)) return false;
            // Each numeric check matches the -32767 written by SetDefaultValues; a field holding 0
            // makes the method return false.
            if (_StimulusWarbleModulation != -32767) return false;
            if (_MaskingWarbleModulation != -32767) return false;
            if (_StimulusWarbleModulationSize != -32767) return false;
            if (_MaskingWarbleModulationSize != -32767) return false;
            if (!Utils.IsUndefined<TAUXParm>(_StimulusAuxiliary, TAUXParm.Undefined)) return false;
            if (!Utils.IsUndefined<TAUXParm>(_MaskingAuxiliary, TAUXParm.Undefined)) return false;
            if (!Utils.IsUndefined<TSignalOutput>(_StimulusSignalOutput, TSignalOutput.Undefined)) return false;
            if (!Utils.IsUndefined<TSignalOutput>(_MaskingSignalOutput, TSignalOutput.Undefined)) return false;
            if (!Utils.IsUndefined<TPresentType>(_StimulusPresentationType, TPresentType.Undefined)) return false;
            if (!Utils.IsUndefined<TPresentType>(_MaskingPresentationType, TPresentType.Undefined)) return false;
            if (_StimulusPulseModulation != -32767) return false;
            if (_MaskingPulseModulation != -32767) return false;
            if (_StimulusPulseCycle != -32767) return false;
            if (_MaskingPulseCycle != -32767) return false;
            if (_StimulusAmplitudeModulation != -32767) return false;
            if (_MaskingAmplitudeModulation != -32767) return false;
            if (_StimulusFrequencyModulation != -32767) return false;
            if (_MaskingFrequencyModulation != -32767) return false;
            if (_StimulusOnTime != -32767) return false;
            if (_MaskingOnTime != -32767) return false;
            if (_StimulusOffTime != -32767) return false;
            if (_MaskingOffTime != -32767) return false;
            if (_StimulusSiSiParameter != -32767) return false;
            if (_MaskingSiSiParameter != -32767) return false;
            if (!Utils.IsUndefined<TTransType>(_StimulusTransducerType, TTransType.Undefined)) return false;
            if (!Utils.IsUndefined<TTransType>(_MaskingTransducerType, TTransType.Undefined)) return false;
            if (!Utils.IsUndefined<TTransCalStand>(_StimulusTransducerCalibrationStandard, TTransCalStand.Undefined)) return false;
            if (!Utils.IsUndefined<TTransCalStand>(_MaskingTransducerCalibrationStandard, TTransCalStand.Undefined)) return false;
            // Compared with != rather than through Utils.IsUndefined, unlike the other enum pairs.
            if (_StimulusdBWeighting != TdBWeighting.Undefined) return false;
            if (_MaskingdBWeighting != TdBWeighting.Undefined) return false;
            if (!Utils.IsUndefined<THICondition>(_HearingInstrument_1_Condition, THICondition.Undefined)) return false;
            if (!Utils.IsUndefined<THICondition>(_HearingInstrument_2_Condition, THICondition.Undefined)) return false;
            if (!Utils.IsUndefined<TSpeechThresholdType>(_SpeechThresholdType, TSpeechThresholdType.Undefined)) return false;
            // A whitespace-only string counts as unset here, even though the XML Encode would
            // write it out if some other field were set.
            if (!string.IsNullOrWhiteSpace(_TransducerDescription)) return false;
            if (!string.IsNullOrWhiteSpace(_HearingInstrumentDescription)) return false;
            if (!string.IsNullOrWhiteSpace(_AuxiliaryParameterDescription)) return false;
            if (!string.IsNullOrWhiteSpace(_WordListName)) return false;

            return true;
        }

        /// <summary>
        /// Reads the full layout: 35 Int16 values in exactly the order Encode writes them, then
        /// four strings. Moving any line here or in Encode shifts every field after it. Numeric
        /// fields take the Int16 as it is, while enum fields go through Utils.TryParseEnum, with
        /// the field itself as the out target.
        /// </summary>
        public override void Decode(BlobReader br)
        {
            // The short is consumed whether or not it maps to a known member, so the fields after
            // it stay aligned; whatever TryParseEnum stores through out is kept.
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusSignalType);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingSignalType);
            _StimulusWarbleModulation = br.ReadInt16();
            _MaskingWarbleModulation = br.ReadInt16();
            _StimulusWarbleModulationSize = br.ReadInt16();
            _MaskingWarbleModulationSize = br.ReadInt16();
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusAuxiliary);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingAuxiliary);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusSignalOutput);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingSignalOutput);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusPresentationType);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingPresentationType);
            _StimulusPulseModulation = br.ReadInt16();
            _MaskingPulseModulation = br.ReadInt16();
            _StimulusPulseCycle = br.ReadInt16();
            _MaskingPulseCycle = br.ReadInt16();
            _StimulusAmplitudeModulation = br.ReadInt16();
            _MaskingAmplitudeModulation = br.ReadInt16();
            _StimulusFrequencyModulation = br.ReadInt16();
            _MaskingFrequencyModulation = br.ReadInt16();
            _StimulusOnTime = br.ReadInt16();
            _MaskingOnTime = br.ReadInt16();
            _StimulusOffTime = br.ReadInt16();
            _MaskingOffTime = br.ReadInt16();
            _StimulusSiSiParameter = br.ReadInt16();
            _MaskingSiSiParameter = br.ReadInt16();
            // Transducer, calibration, weighting and hearing instrument enums follow the 26
            // leading shorts in the same stimulus-then-masking order.
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusTransducerType);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingTransducerType);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusTransducerCalibrationStandard);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingTransducerCalibrationStandard);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusdBWeighting);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingdBWeighting);
            Utils.TryParseEnum(br.ReadInt16(), out _HearingInstrument_1_Condition);
            Utils.TryParseEnum(br.ReadInt16(), out _HearingInstrument_2_Condition);
            Utils.TryParseEnum(br.ReadInt16(), out _SpeechThresholdType);
            // The strings follow the 35 numbers, and each call is given 16. The last two pass true
            // where the first two pass false, so keep each flag with its field when editing.
            _TransducerDescription = br.ReadStringWCharsWithLen(16, false);
            _HearingInstrumentDescription = br.ReadStringWCharsWithLen(16, false);
            _AuxiliaryParameterDescription = br.ReadStringWCharsWithLen(16, true);
            _WordListName = br.ReadStringWCharsWithLen(16, true);
        }

        /// <summary>
        /// Writes the same 35 Int16 values and four strings in the order Decode reads them. Enums
        /// are cast to short, so their numeric values are stored, not their names. Fields still at
        /// their unset markers are written as those markers, unlike the XML Encode, which leaves
        /// them out.
        /// </summary>
        public override void Encode(BlobWriter bw)
        {
            // Cast to short so the enum is written through the same Int16 overload as the numeric
            // fields that follow.
            bw.Write((short)_StimulusSignalType);
            bw.Write((short)_MaskingSignalType);
            bw.Write(_StimulusWarbleModulation);
            bw.Write(_MaskingWarbleModulation);
            bw.Write(_StimulusWarbleModulationSize);
            bw.Write(_MaskingWarbleModulationSize);
            bw.Write((short)_StimulusAuxiliary);
            bw.Write((short)_MaskingAuxiliary);
            bw.Write((short)_StimulusSignalOutput);
            bw.Write((short)_MaskingSignalOutput);
            bw.Write((short)_StimulusPresentationType);
            bw.Write((short)_MaskingPresentationType);
            bw.Write(_StimulusPulseModulation);
            bw.Write(_MaskingPulseModulation);
            bw.Write(_StimulusPulseCycle);
            bw.Write(_MaskingPulseCycle);
            bw.Write(_StimulusAmplitudeModulation);
            bw.Write(_MaskingAmplitudeModulation);
            bw.Write(_StimulusFrequencyModulation);
            bw.Write(_MaskingFrequencyModulation);
            bw.Write(_StimulusOnTime);
            bw.Write(_MaskingOnTime);
            bw.Write(_StimulusOffTime);
            bw.Write(_MaskingOffTime);
            bw.Write(_StimulusSiSiParameter);
            bw.Write(_MaskingSiSiParameter);
            bw.Write((short)_StimulusTransducerType);
            bw.Write((short)_MaskingTransducerType);
            bw.Write((short)_StimulusTransducerCalibrationStandard);
            bw.Write((short)_MaskingTransducerCalibrationStandard);
            bw.Write((short)_StimulusdBWeighting);
            bw.Write((short)_MaskingdBWeighting);
            bw.Write((short)_HearingInstrument_1_Condition);
            bw.Write((short)_HearingInstrument_2_Condition);
            bw.Write((short)_SpeechThresholdType);
            // Each string goes to WriteStringWCharsWithLen with 16, matching the 16 that Decode
            // reads with; the true/false flag that Decode passes has no counterpart here.
            bw.WriteStringWCharsWithLen(_TransducerDescription, 16);
            bw.WriteStringWCharsWithLen(_HearingInstrumentDescription, 16);
            bw.WriteStringWCharsWithLen(_AuxiliaryParameterDescription, 16);
            bw.WriteStringWCharsWithLen(_WordListName, 16);
        }

        /// <summary>
        /// Reads the shorter layout: the same first 34 Int16 values as Decode, ending with the two
        /// hearing instrument conditions. SpeechThresholdType and the four strings are not read, so
        /// they keep whatever they held before the call, for example the constructor's unset
        /// markers.
        /// </summary>
        public override void Decode100(BlobReader br)
        {
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusSignalType);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingSignalType);
            _StimulusWarbleModulation = br.ReadInt16();
            _MaskingWarbleModulation = br.ReadInt16();
            _StimulusWarbleModulationSize = br.ReadInt16();
            _MaskingWarbleModulationSize = br.ReadInt16();
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusAuxiliary);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingAuxiliary);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusSignalOutput);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingSignalOutput);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusPresentationType);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingPresentationType);
            _StimulusPulseModulation = br.ReadInt16();
            _MaskingPulseModulation = br.ReadInt16();
            _StimulusPulseCycle = br.ReadInt16();
            _MaskingPulseCycle = br.ReadInt16();
            _StimulusAmplitudeModulation = br.ReadInt16();
            _MaskingAmplitudeModulation = br.ReadInt16();
            _StimulusFrequencyModulation = br.ReadInt16();
            _MaskingFrequencyModulation = br.ReadInt16();
            _StimulusOnTime = br.ReadInt16();
            _MaskingOnTime = br.ReadInt16();
            _StimulusOffTime = br.ReadInt16();
            _MaskingOffTime = br.ReadInt16();
            _StimulusSiSiParameter = br.ReadInt16();
            _MaskingSiSiParameter = br.ReadInt16();
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusTransducerType);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingTransducerType);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusTransducerCalibrationStandard);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingTransducerCalibrationStandard);
            Utils.TryParseEnum(br.ReadInt16(), out _StimulusdBWeighting);
            Utils.TryParseEnum(br.ReadInt16(), out _MaskingdBWeighting);
            Utils.TryParseEnum(br.ReadInt16(), out _HearingInstrument_1_Condition);
            Utils.TryParseEnum(br.ReadInt16(), out _HearingInstrument_2_Condition);
        }

        /// <summary>
        /// Writes exactly the 34 Int16 values that Decode100 reads, in the same order. Data written
        /// here cannot be read with the full Decode, which would go on to expect a 35th short and
        /// four strings.
        /// </summary>
        public override void Encode100(BlobWriter bw)
        {
            bw.Write((short)_StimulusSignalType);
            bw.Write((short)_MaskingSignalType);
            bw.Write(_StimulusWarbleModulation);
            bw.Write(_MaskingWarbleModulation);
            bw.Write(_StimulusWarbleModulationSize);
            bw.Write(_MaskingWarbleModulationSize);
            bw.Write((short)_StimulusAuxiliary);
            bw.Write((short)_MaskingAuxiliary);
            bw.Write((short)_StimulusSignalOutput);
            bw.Write((short)_MaskingSignalOutput);
            bw.Write((short)_StimulusPresentationType);
            bw.Write((short)_MaskingPresentationType);
            bw.Write(_StimulusPulseModulation);
            bw.Write(_MaskingPulseModulation);
            bw.Write(_StimulusPulseCycle);
            bw.Write(_MaskingPulseCycle);
            bw.Write(_StimulusAmplitudeModulation);
            bw.Write(_MaskingAmplitudeModulation);
            bw.Write(_StimulusFrequencyModulation);
            bw.Write(_MaskingFrequencyModulation);
            bw.Write(_StimulusOnTime);
            bw.Write(_MaskingOnTime);
            bw.Write(_StimulusOffTime);
            bw.Write(_MaskingOffTime);
            bw.Write(_StimulusSiSiParameter);
            bw.Write(_MaskingSiSiParameter);
            bw.Write((short)_StimulusTransducerType);
            bw.Write((short)_MaskingTransducerType);
            bw.Write((short)_StimulusTransducerCalibrationStandard);
            bw.Write((short)_MaskingTransducerCalibrationStandard);
            bw.Write((short)_StimulusdBWeighting);
            bw.Write((short)_MaskingdBWeighting);
            bw.Write((short)_HearingInstrument_1_Condition);
            bw.Write((short)_HearingInstrument_2_Condition);
        }

        /// <summary>
        /// Returns false and writes nothing when every field is unset, so callers can leave out an
        /// empty element. Otherwise it writes one MeasCond element and returns true.
        /// </summary>
        public override Boolean Encode(NoahXmlWriter stream)
        {
            if (HasDefaultValuesOnly()) return false;

            // The element order below differs from the binary layout: enums and descriptions come
            // first, then the scaled numbers. The XML Decode asks for each value by element name.
            stream.WriteStartElement(TTMLNames.MeasCond);

            // The signal type, signal output and dB weighting pairs are always written, with
            // Undefined replaced by NoSignalApplied, NoSignalOutput or NodBWeighting. Reading the
            // element back therefore hands the substitute's name to Try2Parse, not Undefined.
            stream.WriteElementString("StimulusSignalType", Utils.IsUndefined(_StimulusSignalType, TSignalType.Undefined) ? TSignalType.NoSignalApplied.ToString() : _StimulusSignalType.ToString(), false);
            stream.WriteElementString("MaskingSignalType", Utils.IsUndefined(_MaskingSignalType, TSignalType.Undefined) ? TSignalType.NoSignalApplied.ToString() : _MaskingSignalType.ToString(), false);

            stream.WriteElementString("StimulusSignalOutput", Utils.IsUndefined(_StimulusSignalOutput, TSignalOutput.Undefined) ? TSignalOutput.NoSignalOutput.ToString() : _StimulusSignalOutput.ToString(), false);
            stream.WriteElementString("MaskingSignalOutput", Utils.IsUndefined(_MaskingSignalOutput, TSignalOutput.Undefined) ? TSignalOutput.NoSignalOutput.ToString() : _MaskingSignalOutput.ToString(), false);

            stream.WriteElementString("StimulusdBWeighting", Utils.IsUndefined(_StimulusdBWeighting, TdBWeighting.Undefined) ? TdBWeighting.NodBWeighting.ToString() : _StimulusdBWeighting.ToString(), false);
            stream.WriteElementString("MaskingdBWeighting", Utils.IsUndefined(_MaskingdBWeighting, TdBWeighting.Undefined) ? TdBWeighting.NodBWeighting.ToString() : _MaskingdBWeighting.ToString(), false);

            // From here on, enum fields are written only when set. An Undefined presentation,
            // transducer, calibration, hearing instrument, auxiliary or speech threshold value
            // produces no element at all.
            if (!Utils.IsUndefined(_StimulusPresentationType, TPresentType.Undefined)) stream.WriteElementString("StimulusPresentationType", _StimulusPresentationType.ToString(), false);
            if (!Utils.IsUndefined(_MaskingPresentationType, TPresentType.Undefined)) stream.WriteElementString("MaskingPresentationType", _MaskingPresentationType.ToString(), false);

            if (!Utils.IsUndefined(_StimulusTransducerType, TTransType.Undefined)) stream.WriteElementString("StimulusTransducerType", _StimulusTransducerType.ToString(), false);
            if (!Utils.IsUndefined(_MaskingTransducerType, TTransType.Undefined)) stream.WriteElementString("MaskingTransducerType", _MaskingTransducerType.ToString(), false);
            // Descriptions and the word list name are written unconditionally, even when empty;
            // only HasDefaultValuesOnly can suppress them, by suppressing the whole element.
            stream.WriteElementString("TransducerDescription", _TransducerDescription, false);
            if (!Utils.IsUndefined(_StimulusTransducerCalibrationStandard, TTransCalStand.Undefined)) stream.WriteElementString("StimulusTransducerCalibrationStandard", _StimulusTransducerCalibrationStandard.ToString(), false);
            if (!Utils.IsUndefined(_MaskingTransducerCalibrationStandard, TTransCalStand.Undefined)) stream.WriteElementString("MaskingTransducerCalibrationStandard", _MaskingTransducerCalibrationStandard.ToString(), false);

            if (!Utils.IsUndefined(_HearingInstrument_1_Condition, THICondition.Undefined)) stream.WriteElementString("HearingInstrument_1_Condition", _HearingInstrument_1_Condition.ToString(), false);
            if (!Utils.IsUndefined(_HearingInstrument_2_Condition, THICondition.Undefined)) stream.WriteElementString("HearingInstrument_2_Condition", _HearingInstrument_2_Condition.ToString(), false);
            stream.WriteElementString("HearingInstrumentDescription", _HearingInstrumentDescription, false);

            if (!Utils.IsUndefined(_StimulusAuxiliary, TAUXParm.Undefined)) stream.WriteElementString("StimulusAuxiliary", _StimulusAuxiliary.ToString(), false);
            if (!Utils.IsUndefined(_MaskingAuxiliary, TAUXParm.Undefined)) stream.WriteElementString("MaskingAuxiliary", _MaskingAuxiliary.ToString(), false);
            stream.WriteElementString("WordListName", _WordListName, false);
            stream.WriteElementString("AuxiliaryParameterDescription", _AuxiliaryParameterDescription, false);

            if (!Utils.IsUndefined(_SpeechThresholdType, TSpeechThresholdType.Undefined)) stream.WriteElementString("SpeechThresholdType", _SpeechThresholdType.ToString(), false);

            // Each numeric setting is written only when it is not -32767. It is divided by a fixed
            // factor, and a count that goes with that factor is passed after it: 1000 with 3 for
            // on and off times, so a stored 1500 becomes 1.5.
            if (_StimulusOnTime != -32767) stream.WriteElementString("StimulusOnTime", _StimulusOnTime / 1000D, 3);
            if (_MaskingOnTime != -32767) stream.WriteElementString("MaskingOnTime", _MaskingOnTime / 1000D, 3);
            if (_StimulusOffTime != -32767) stream.WriteElementString("StimulusOffTime", _StimulusOffTime / 1000D, 3);
            if (_MaskingOffTime != -32767) stream.WriteElementString("MaskingOffTime", _MaskingOffTime / 1000D, 3);
            // SiSi values are kept in tenths and passed with 1: a stored 35 becomes 3.5.
            if (_StimulusSiSiParameter != -32767) stream.WriteElementString("StimulusSiSiParameter", _StimulusSiSiParameter / 10D, 1);
            if (_MaskingSiSiParameter != -32767) stream.WriteElementString("MaskingSiSiParameter", _MaskingSiSiParameter / 10D, 1);

            // Warble modulation is the one numeric setting written as the raw integer with no
            // scaling, and the XML Decode reads it back with factor 1.
            if (_StimulusWarbleModulation != -32767) stream.WriteElementString("StimulusWarbleModulation", _StimulusWarbleModulation, false);
            if (_MaskingWarbleModulation != -32767) stream.WriteElementString("MaskingWarbleModulation", _MaskingWarbleModulation, false);
            // Warble size, frequency modulation and pulse cycle use 100 with 2, and amplitude and
            // pulse modulation use 10 with 1. For example, a stored -5 amplitude modulation is
            // written from -0.5.
            if (_StimulusWarbleModulationSize != -32767) stream.WriteElementString("StimulusWarbleModulationSize", _StimulusWarbleModulationSize / 100D, 2);
            if (_MaskingWarbleModulationSize != -32767) stream.WriteElementString("MaskingWarbleModulationSize", _MaskingWarbleModulationSize / 100D, 2);
            if (_StimulusFrequencyModulation != -32767) stream.WriteElementString("StimulusFrequencyModulation", _StimulusFrequencyModulation / 100D, 2);
            if (_MaskingFrequencyModulation != -32767) stream.WriteElementString("MaskingFrequencyModulation", _MaskingFrequencyModulation / 100D, 2);
            if (_StimulusAmplitudeModulation != -32767) stream.WriteElementString("StimulusAmplitudeModulation", _StimulusAmplitudeModulation / 10D, 1);
            if (_MaskingAmplitudeModulation != -32767) stream.WriteElementString("MaskingAmplitudeModulation", _MaskingAmplitudeModulation / 10D, 1);

            if (_StimulusPulseModulation != -32767) stream.WriteElementString("StimulusPulseModulation", _StimulusPulseModulation / 10D, 1);
            if (_MaskingPulseModulation != -32767) stream.WriteElementString("MaskingPulseModulation", _MaskingPulseModulation / 10D, 1);
            if (_StimulusPulseCycle != -32767) stream.WriteElementString("StimulusPulseCycle", _StimulusPulseCycle / 100D, 2);
            if (_MaskingPulseCycle != -32767) stream.WriteElementString("MaskingPulseCycle", _MaskingPulseCycle / 100D, 2);

            // Closes the single MeasCond element opened above; every path that writes the start
            // tag without throwing reaches this line.
            stream.WriteEndElement(); // MeasCond

            return true;
        }

        /// <summary>
        /// Fills the fields from a MeasCond node, looking up each value by element name through
        /// getElementData or getShortElement. A null node returns at once and leaves every field as
        /// it was. SetDefaultValues is not called first, so the result for a missing element
        /// depends on what these helpers return for it.
        /// </summary>
        public override void Decode(XmlNode srcnode, XmlNamespaceManager nsmgr)
        {
            if (srcnode == null)
                return;

            // Each enum call passes the field's current value, evaluated before the call, together
            // with the element text, and Try2Parse writes its result back through the same field
            // as out.
            Utils.Try2Parse<TSignalType>(_StimulusSignalType, NoahXmlReader.getElementData(srcnode, "StimulusSignalType", nsmgr), out _StimulusSignalType);
            Utils.Try2Parse<TSignalType>(_MaskingSignalType, NoahXmlReader.getElementData(srcnode, "MaskingSignalType", nsmgr), out _MaskingSignalType);
            Utils.Try2Parse<TSignalOutput>(_StimulusSignalOutput, NoahXmlReader.getElementData(srcnode, "StimulusSignalOutput", nsmgr), out _StimulusSignalOutput);
            Utils.Try2Parse<TSignalOutput>(_MaskingSignalOutput, NoahXmlReader.getElementData(srcnode, "MaskingSignalOutput", nsmgr), out _MaskingSignalOutput);
            Utils.Try2Parse<TdBWeighting>(_StimulusdBWeighting, NoahXmlReader.getElementData(srcnode, "StimulusdBWeighting", nsmgr), out _StimulusdBWeighting);
            Utils.Try2Parse<TdBWeighting>(_MaskingdBWeighting, NoahXmlReader.getElementData(srcnode, "MaskingdBWeighting", nsmgr), out _MaskingdBWeighting);

            // Presentation, transducer, calibration, hearing instrument, auxiliary and speech
            // threshold enums are read the same way, although the XML Encode may have left their
            // elements out.
            Utils.Try2Parse<TPresentType>(_StimulusPresentationType, NoahXmlReader.getElementData(srcnode, "StimulusPresentationType", nsmgr), out _StimulusPresentationType);
            Utils.Try2Parse<TPresentType>(_MaskingPresentationType, NoahXmlReader.getElementData(srcnode, "MaskingPresentationType", nsmgr), out _MaskingPresentationType);

            Utils.Try2Parse<TTransType>(_StimulusTransducerType, NoahXmlReader.getElementData(srcnode, "StimulusTransducerType", nsmgr), out _StimulusTransducerType);
            Utils.Try2Parse<TTransType>(_MaskingTransducerType, NoahXmlReader.getElementData(srcnode, "MaskingTransducerType", nsmgr), out _MaskingTransducerType);
            // Strings are assigned straight from getElementData with no parsing, so whatever it
            // returns for an absent or empty element goes into the field as it is.
            _TransducerDescription = NoahXmlReader.getElementData(srcnode, "TransducerDescription", nsmgr);
            Utils.Try2Parse<TTransCalStand>(_StimulusTransducerCalibrationStandard, NoahXmlReader.getElementData(srcnode, "StimulusTransducerCalibrationStandard", nsmgr), out _StimulusTransducerCalibrationStandard);
            Utils.Try2Parse<TTransCalStand>(_MaskingTransducerCalibrationStandard, NoahXmlReader.getElementData(srcnode, "MaskingTransducerCalibrationStandard", nsmgr), out _MaskingTransducerCalibrationStandard);

            Utils.Try2Parse<THICondition>(_HearingInstrument_1_Condition, NoahXmlReader.getElementData(srcnode, "HearingInstrument_1_Condition", nsmgr), out _HearingInstrument_1_Condition);
            Utils.Try2Parse<THICondition>(_HearingInstrument_2_Condition, NoahXmlReader.getElementData(srcnode, "HearingInstrument_2_Condition", nsmgr), out _HearingInstrument_2_Condition);
            _HearingInstrumentDescription = NoahXmlReader.getElementData(srcnode, "HearingInstrumentDescription", nsmgr);

            Utils.Try2Parse<TAUXParm>(_StimulusAuxiliary, NoahXmlReader.getElementData(srcnode, "StimulusAuxiliary", nsmgr), out _StimulusAuxiliary);
            Utils.Try2Parse<TAUXParm>(_MaskingAuxiliary, NoahXmlReader.getElementData(srcnode, "MaskingAuxiliary", nsmgr), out _MaskingAuxiliary);
            _WordListName = NoahXmlReader.getElementData(srcnode, "WordListName", nsmgr);
            _AuxiliaryParameterDescription = NoahXmlReader.getElementData(srcnode, "AuxiliaryParameterDescription", nsmgr);

            Utils.Try2Parse<TSpeechThresholdType>(_SpeechThresholdType, NoahXmlReader.getElementData(srcnode, "SpeechThresholdType", nsmgr), out _SpeechThresholdType);

            // Numbers come back through getShortElement with -32767 as the default and the same
            // factor the XML Encode divided by: 1000 for times and 10 for SiSi. Change a factor
            // here and its divisor in the XML Encode together, or every value shifts by that
            // factor.
            _StimulusOnTime = NoahXmlReader.getShortElement(srcnode, "StimulusOnTime", nsmgr, -32767, 1000);
            _MaskingOnTime = NoahXmlReader.getShortElement(srcnode, "MaskingOnTime", nsmgr, -32767, 1000);
            _StimulusOffTime = NoahXmlReader.getShortElement(srcnode, "StimulusOffTime", nsmgr, -32767, 1000);
            _MaskingOffTime = NoahXmlReader.getShortElement(srcnode, "MaskingOffTime", nsmgr, -32767, 1000);
            _StimulusSiSiParameter = NoahXmlReader.getShortElement(srcnode, "StimulusSiSiParameter", nsmgr, -32767, 10);
            _MaskingSiSiParameter = NoahXmlReader.getShortElement(srcnode, "MaskingSiSiParameter", nsmgr, -32767, 10);

            // Factor 1 matches the unscaled warble modulation write; the other factors here are
            // 100 for warble size and frequency modulation and 10 for amplitude modulation.
            _StimulusWarbleModulation = NoahXmlReader.getShortElement(srcnode, "StimulusWarbleModulation", nsmgr, -32767, 1);
            _MaskingWarbleModulation = NoahXmlReader.getShortElement(srcnode, "MaskingWarbleModulation", nsmgr, -32767, 1);
            _StimulusWarbleModulationSize = NoahXmlReader.getShortElement(srcnode, "StimulusWarbleModulationSize", nsmgr, -32767, 100);
            _MaskingWarbleModulationSize = NoahXmlReader.getShortElement(srcnode, "MaskingWarbleModulationSize", nsmgr, -32767, 100);
            _StimulusFrequencyModulation = NoahXmlReader.getShortElement(srcnode, "StimulusFrequencyModulation", nsmgr, -32767, 100);
            _MaskingFrequencyModulation = NoahXmlReader.getShortElement(srcnode, "MaskingFrequencyModulation", nsmgr, -32767, 100);
            _StimulusAmplitudeModulation = NoahXmlReader.getShortElement(srcnode, "StimulusAmplitudeModulation", nsmgr, -32767, 10);
            _MaskingAmplitudeModulation = NoahXmlReader.getShortElement(srcnode, "MaskingAmplitudeModulation", nsmgr, -32767, 10);

            // Pulse modulation uses 10 and pulse cycle uses 100, matching the 10D and 100D
            // divisors in the XML Encode. Keep them in step so that a written 0.25 pulse cycle and
            // its stored 25 stay paired.
            _StimulusPulseModulation = NoahXmlReader.getShortElement(srcnode, "StimulusPulseModulation", nsmgr, -32767, 10);
            _MaskingPulseModulation = NoahXmlReader.getShortElement(srcnode, "MaskingPulseModulation", nsmgr, -32767, 10);
            _StimulusPulseCycle = NoahXmlReader.getShortElement(srcnode, "StimulusPulseCycle", nsmgr, -32767, 100);
            _MaskingPulseCycle = NoahXmlReader.getShortElement(srcnode, "MaskingPulseCycle", nsmgr, -32767, 100);
        }
    }
}
