/*
 * Holds one additional masking point as stimulus level, masking level and status strings.
 */
namespace Privevex.Noah.ActionConverters
{
    class AdditionalMaskingPoint
    {
        public string AdditionalStimulusLevel { get; set; }

        public string AdditionalMaskingLevel { get; set; }

        public string AdditionalMaskingPointStatus { get; set; }
    }
}
